using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Principal;
using System.Text;
using Ellavan.ADA.ActiveDirectory.Services;
using Ellavan.Common.Services.Serialization.Deserialized;

using Ellavan.ADA.ExchangeServer.MailboxAuditLog;


namespace Ellavan.ADA.ExchangeServer.PowershellDataConverter
{
    public class DataExtractor
    {
        /// <summary>
        /// Compare on equals byte array bArrayToCmp into byte array bArrayIn from specified offset (iOffset)
        /// </summary>
        /// <param name="bArrayIn">incoming byte array</param>
        /// <param name="bArrayToCmp">byte array to compare</param>
        /// <param name="iOffset">offset in incoming byte array before start compare</param>
        /// <returns>
        ///  true if everything equals
        /// </returns>
        public static bool CompareByteArray(byte[] bArrayIn, byte[] bArrayToCmp, int iOffset)
        {
            if (bArrayToCmp.GetLength(0) + iOffset > bArrayIn.GetLength(0))
            {
                return false;
            }

            for (int i = 0; i < bArrayToCmp.GetLength(0); i++)
            {
                byte b1 = bArrayIn[i + iOffset];
                byte b2 = bArrayToCmp[i];

                if (b1 != b2) return false;
            }

            return true;
        }

        /// <summary>
        /// Looks for index of sequent bytes, based on given string.
        /// </summary>
        /// <param name="str">string to be converted into byte array and find it in bArray</param>
        /// <param name="bArray">byte array to find</param>
        /// <param name="iStartIndex">Incoming byte array start index</param>
        /// <returns>
        /// returns index of given bytes if bytes sequence are found or -1 if not.
        /// </returns>
        public static int LookStringInByteArray(string str, byte[] bArray, int iStartIndex)
        {
            return LookStringInByteArray(Encoding.ASCII.GetBytes(str), bArray, iStartIndex);
        }

        /// <summary>
        /// Looks for index of sequent bytes, based on given string.
        /// </summary>
        /// <param name="strArr">byte array represented value to find in bArray</param>
        /// <param name="bArray">byte array where to find strArr</param>
        /// <param name="iStartIndex">Incoming byte array start index</param>
        /// <returns>
        /// returns index of given bytes if bytes sequence are found or -1 if not.
        /// </returns>
        public static int LookStringInByteArray(byte[] strArr, byte[] bArray, int iStartIndex)
        {
            if (strArr.GetLength(0) + iStartIndex > bArray.GetLength(0))
            {
                return -1;
            }


            for (int i = 0; i < bArray.GetLength(0) - iStartIndex - strArr.GetLength(0) + 1; i++)
            {
                if (CompareByteArray(bArray, strArr, iStartIndex + i))
                {
                    return iStartIndex + i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Simple not optimized array copy function.
        /// </summary>
        /// <param name="bArraySource">incoming byte array as raw data</param>
        /// <param name="iStartCopyFrom">index to start copy rom</param>
        /// <param name="bArrayTarget">resulted byte array</param>
        public static void CopyArray(byte[] bArraySource, int iStartCopyFrom, ref byte[] bArrayTarget)
        {
            int iSize = bArraySource.GetLength(0) - iStartCopyFrom;
            bArrayTarget = new byte[iSize];

            for (int i = 0; i < iSize; i++)
            {
                bArrayTarget[i] = bArraySource[i + iStartCopyFrom];
            }
        }

        private static Dictionary<string, string> ReadParameters(BinaryReader br, string[] strParamNames)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            int iParamNamesCount = strParamNames.GetLength(0);

            for (int i = 0; i < iParamNamesCount; i++)
            {
                switch (br.ReadByte())
                {
                    case 0x06:
                        br.ReadInt32();
                        result[strParamNames[i]] = br.ReadString();
                        break;
                    case 0x09:
                        br.ReadInt32();
                        result[strParamNames[i]] = "";
                        break;
                    case 0x0A:
                        result[strParamNames[i]] = "";
                        break;
                    default:
                        return null;
                }
            }

            return result;
        }

        /// <summary>
        ///  Corrects member names
        /// </summary>
        /// <param name="strMember" >member to be corrected</param>
        /// <returns>
        ///  returns the corrected member name
        /// </returns>
        public static string CorrectMemberName(string strMember)
        {
            int idx = strMember.IndexOf("]");

            if (idx >= 0)
            {
                strMember = strMember.Substring(idx + 1);
            }

            idx = strMember.IndexOf(":");

            if (idx >= 0)
            {
                strMember = strMember.Substring(0, idx);
            }

            return strMember;
        }

        /// <summary>
        /// Extracts string data from incoming byte array, based on serialized type
        /// </summary>
        /// <param name="strTypeName">serialized type name</param>
        /// <param name="bData">raw byte data</param>
        public static List<Dictionary<string, string>> ExtractStringData(string strTypeName, byte[] bData)
        {
            using (MemoryStream exoMS = new MemoryStream(bData))
            {
                DeserializedInstance exoDeserializedInstance = new BinaryDeserializer().Deserialize(exoMS);
                
                DeserializedInstanceTraversal exoDIT = new DeserializedInstanceTraversal();
                StringEnvironment strEnv = new StringEnvironment(strTypeName);

                exoDIT.Traverse(exoDeserializedInstance, strEnv);

                return strEnv.GetStringProperties();
            }
        }

        /// <summary>
        /// Extracts data from incoming byte array, based on serialized type 
        /// </summary>
        /// <param name="strTypeName">serialized type name</param>
        /// <param name="bData">raw byte data</param>
        public static List<Dictionary<string, string>> ExtractData(string strTypeName, byte[] bData)
        {
            BinaryReader br;
            int nIndex = 0;
            List<Dictionary<string, string>> lParams = null;

            byte[] bRawData = null;

            while (nIndex!= -1)
            {
                nIndex = LookStringInByteArray(strTypeName, bData, nIndex);

                if (nIndex < 0) break;
               
                int nStart = nIndex - 1 - 4 - 1;

                if (nStart < 0)
                {
                    nIndex++;
                    continue;
                }

                byte bType = bData[nStart];
                if (0x04 == bType || 0x05 == bType)
                {
                    DataExtractor.CopyArray(bData, nStart, ref bRawData);
                    break;
                }
                nIndex ++;
            }
            if (-1 == nIndex || null == bRawData)
            {
                return null;
            }

            using (MemoryStream msHexSrc = new MemoryStream(bRawData))
            {
                br = new BinaryReader(msHexSrc);

                byte cSType = br.ReadByte();

                int lId =   br.ReadInt32();
                br.ReadString();
                int Count = br.ReadInt32();

                if (Count <= 0) return null;

                string[] strParamNames = new string[Count];

                for (int i = 0; i < Count; i++)
                {
                    strParamNames[i] = CorrectMemberName(br.ReadString());
                }

                for (int i = 0; i < Count; i++)
                {
                    byte b = br.ReadByte();
                    if (b != 0x01) return null;
                }

                if (0x05 == cSType)
                {
                    br.ReadInt32();
                }



                Dictionary<string, string> dictNxtStr = ReadParameters(br, strParamNames);

                if (null == dictNxtStr) return null;

                lParams = new List<Dictionary<string, string>>();
                lParams.Add(dictNxtStr);

                while (true)
                {
                    Dictionary<string, string> dictStr;

                    switch (br.ReadByte())
                    {
                        case 0x01:
                            {
                                br.ReadInt32();
                                int lTmpId = br.ReadInt32();

                                if (lTmpId != lId) return lParams;

                                dictStr = ReadParameters(br, strParamNames);

                                if (null == dictStr)
                                {
                                    return lParams;
                                }

                                lParams.Add(dictStr);

                            }
                            break;
                        default:
                            return lParams;
                    }
                }
            }
        }


    
        public static SecurityPrincipal CreateSecurityPrincipalByIdentity(byte[] data, string identity)
        {
            SecurityPrincipal result = null;

            var SidStr = Encoding.UTF8.GetBytes("\u0006");
            int ind = DataExtractor.LookStringInByteArray($"\u0006["+ identity, data, 0);

            if (ind >= 0)
            {
                byte[] bufData;
                int indExt = DataExtractor.LookStringInByteArray( SidStr, data, ind + 1);

                if (indExt > ind)
                {
                    result = new SecurityPrincipal();
                   
                    bufData = new byte[indExt - ind];
                    Array.Copy(data, ind, bufData, 0, indExt - ind);
                    result.DistinguishedName = Encoding.UTF8.GetString(bufData);

                    ind = DataExtractor.LookStringInByteArray(Encoding.UTF8.GetBytes("\u0006CanonicalName"), data, indExt);

                    if (ind > indExt)
                    {
                        indExt = DataExtractor.LookStringInByteArray(SidStr, data, ind + 1);

                        if (indExt > ind)
                        {
                            bufData = new byte[indExt - ind];
                            Array.Copy(data, ind, bufData, 0, indExt - ind);
                            result.Sid = new SecurityIdentifier(Encoding.UTF8.GetString(bufData));
                        }
                    }

                }

               
            }
            if (null != result)
            {
                result.Name = identity;
            }
            return result;
        }

    }
   
    
}
