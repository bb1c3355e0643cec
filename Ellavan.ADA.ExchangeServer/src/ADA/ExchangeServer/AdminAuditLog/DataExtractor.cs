/*
 * Pulls parameter records out of a binary blob and copies PowerShell object properties onto
 * AdminAuditLogEvent. ExtractData(string, byte[]) scans for the ASCII type name, steps back to a
 * header whose tag byte is 4 or 5, and copies the blob from there. It reads that copy with
 * BinaryReader as a member-name list followed by value records, each becoming a dictionary keyed
 * by those names. UpdateEvent turns such dictionaries into CmdletParameter and ModifiedProperty
 * entries, and FillDefaultValue sets the event's scalar fields from a PSPropertyInfo collection.
 * All members are static and keep no state.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.IO;
using System.Management.Automation;
using System.Reflection;
using System.Text;

#endregion

namespace Ellavan.ADA.ExchangeServer.AdminAuditLog
{
    public class DataExtractor
    {
        /// <summary>
        /// True when every byte of bArrayToCmp equals bArrayIn from iOffset on; false if the
        /// pattern would run past the end. An empty pattern matches at any offset within range.
        /// </summary>
        public static bool CompareByteArray(byte[] bArrayIn, byte[] bArrayToCmp, int iOffset)
        {
            if (bArrayToCmp.GetLength(0) + iOffset > bArrayIn.GetLength(0))
                return false;
            for (int i = 0; i < bArrayToCmp.GetLength(0); i++)
            {
                byte b1 = bArrayIn[i + iOffset];
                byte b2 = bArrayToCmp[i];
                if (b1 != b2)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Linear search for the ASCII bytes of str starting at iStartIndex, returning the absolute
        /// index of the first match or -1. For a 10-byte array, start 2 and a 3-byte pattern, size
        /// is 10 - 2 - 3 + 1 = 6, offsets 2 to 7. Non-ASCII characters encode as '?'.
        /// </summary>
        public static int LookStringInByteArray(string str, byte[] bArray, int iStartIndex)
        {
            byte[] bStr = Encoding.ASCII.GetBytes(str);
            if (bStr.GetLength(0) + iStartIndex > bArray.GetLength(0))
                return -1;
            int size = bArray.GetLength(0) - iStartIndex - bStr.GetLength(0) + 1;
            for (int i = 0; i < size; i++)
            {
                if (CompareByteArray(bArray, bStr, iStartIndex + i))
                    return iStartIndex + i;
            }
            return -1;
        }

        /// <summary>
        /// Replaces bArrayTarget with a new array holding the tail from iStartCopyFrom: 10 bytes
        /// copied from 4 give 6.
        /// </summary>
        public static void CopyArray(byte[] bArraySource, int iStartCopyFrom, ref byte[] bArrayTarget)
        {
            int size = bArraySource.GetLength(0) - iStartCopyFrom;
            bArrayTarget = new byte[size];
            for (int i = 0; i < size; i++)
                bArrayTarget[i] = bArraySource[i + iStartCopyFrom];
        }

        /// <summary>
        /// Reads one value per member name, in name order, from the reader's position. Tags 6 and 9
        /// each first skip a four-byte integer, and tag 6 then reads a length-prefixed string.
        /// Missing values become empty strings, and any other tag returns null for the whole
        /// record.
        /// </summary>
        private static Dictionary<string, string> ExtractData(BinaryReader parser, string[] strParamNames)
        {
            Dictionary<string, string> dictData = new Dictionary<string, string>();
            int iNum = strParamNames.GetLength(0);
            for (int i = 0; i < iNum; i++)
            {
                byte objType = parser.ReadByte();

                // 6 - string
                if (6 == objType)
                {
                    int iStrLen = parser.ReadInt32();
                    dictData[strParamNames[i]] = parser.ReadString(); 
                }
                // 9 - dictionary
                else if (9 == objType)
                {
                    int iDictNum = parser.ReadInt32(); // just ignore it
                    dictData[strParamNames[i]] = string.Empty;
                }
                // 10 - null
                else if (10 == objType)
                {
                    dictData[strParamNames[i]] = string.Empty;
                }
                else
                    return null;
            }
            return dictData;
        }

        /// <summary>
        /// Keeps the text after the first COMMA, then cuts before the first SBRACES; a name with
        /// neither comes back unchanged, and only the first COMMA counts.
        /// </summary>
        private static string PureTypeName(string strTypeName)
        {
            int iSeparPos = strTypeName.IndexOf(AdminAuditLogPStrings.COMMA);
            if (iSeparPos >= 0)
                strTypeName = strTypeName.Substring(iSeparPos + 1);
            iSeparPos = strTypeName.IndexOf(AdminAuditLogPStrings.SBRACES);
            if (iSeparPos >= 0)
                strTypeName = strTypeName.Substring(0, iSeparPos);
            return strTypeName;
        }

        /// <summary>
        /// Returns one dictionary per value record after the header found for strTypeName. Returns
        /// null when no header is found, the member count is not positive, a member flag is not 1,
        /// or the first record has an unknown tag. Reading past the end throws
        /// EndOfStreamException, which is not caught here.
        /// </summary>
        public static List<Dictionary<string, string>> ExtractData(string strTypeName, byte[] bData)
        {
            byte[] bParams = null;
            int iOffset = 0;
            while (true)
            {
                iOffset = LookStringInByteArray(strTypeName, bData, iOffset);
                if (iOffset < 0)
                    break;

                // take 1 byte before the type name - should be data type
                int iParamsOffset = iOffset - 1 - 4 - 1;
                if (iParamsOffset < 0)
                {
                    iOffset++;
                    continue;
                }
                byte b = bData[iParamsOffset];
                // A match without tag 4 or 5 before it is passed over, and the scan resumes one
                // byte later.
                if (4 == b || 5 == b)
                {
                    CopyArray(bData, iParamsOffset, ref bParams);
                    break;
                }
                else
                    iOffset++;
            }
            if (-1 == iOffset || null == bParams)
                return null;
            MemoryStream stream = new MemoryStream(bParams);
            using (BinaryReader parser = new BinaryReader(stream))
            {
                // The header is read in order: tag, a count that later records must repeat, the
                // record type name (not compared with strTypeName), and the member count.
                byte cType = parser.ReadByte();
                int numElements = parser.ReadInt32();
                string recordTypeName = parser.ReadString();
                int iParamsNum = parser.ReadInt32();
                if (iParamsNum > 0)
                {
                    string[] strParamNames = new string[iParamsNum];
                    for (int i = 0; i < iParamsNum; i++)
                        strParamNames[i] = PureTypeName(parser.ReadString());
                    // read boolean - not used
                    for (int i = 0; i < iParamsNum; i++)
                    {
                        // Each member has a flag byte that must be 1; anything else rejects the
                        // whole blob.
                        if (1 != parser.ReadByte())
                            return null;
                    }
                    // Tag 5 headers carry one more four-byte integer before the first record,
                    // which is skipped.
                    if (5 == cType)
                    {
                        int iCount = parser.ReadInt32();
                    }
                    Dictionary<string, string> paramsData = ExtractData(parser, strParamNames);
                    if (null == paramsData)
                        return null;
                    List<Dictionary<string, string>> lstData = new List<Dictionary<string, string>>();
                    lstData.Add(paramsData);
                    while (true)
                    {
                        // Each further record starts with byte 1, a skipped integer and an index
                        // that must equal numElements; the first mismatch or bad record ends the
                        // list, keeping what was read.
                        if (1 != parser.ReadByte()) // 1 - data item
                            break;
                        parser.ReadInt32();
                        int iListIndex = parser.ReadInt32();
                        if (iListIndex != numElements)
                            break;
                        Dictionary<string, string> data = ExtractData(parser, strParamNames);
                        if (null == data)
                            break;
                        lstData.Add(data);
                    }
                    return lstData;
                }
            }
            return null;
        }

        /// <summary>
        /// Appends to the event's lists without clearing them, so a second call duplicates entries.
        /// A parameter needs PARAMNAME and PARAMVALUE, and a modified property needs PARAMNAME,
        /// PARAMOLD and PARMANEW; dictionaries lacking any of these are skipped, while empty values
        /// still yield entries.
        /// </summary>
        public static void UpdateEvent(AdminAuditLogEvent objEvent, List<Dictionary<string, string>> lstParams,
            List<Dictionary<string, string>> lstModifParams)
        {
            // update cmdlet parameters
            if (lstParams != null)
            {
                foreach (Dictionary<string, string> dictParam in lstParams)
                {
                    string name;
                    if (!dictParam.TryGetValue(AdminAuditLogPStrings.PARAMNAME, out name))
                        continue;
                    string val;
                    if (dictParam.TryGetValue(AdminAuditLogPStrings.PARAMVALUE, out val))
                    {
                        CmdletParameter param = new CmdletParameter {Name = name, Value = val};
                        objEvent.CmdletParameters.Add(param);
                    }
                }
            }
            // update modified params
            if (lstModifParams != null)
            {
                foreach (Dictionary<string, string> dictions in lstModifParams)
                {
                    string name;
                    string prev;
                    string curr;
                    if (!dictions.TryGetValue(AdminAuditLogPStrings.PARAMNAME, out name) 
                        || !dictions.TryGetValue(AdminAuditLogPStrings.PARAMOLD, out prev) 
                        || !dictions.TryGetValue(AdminAuditLogPStrings.PARMANEW, out curr))
                        continue;

                    ModifiedProperty param = new ModifiedProperty
                    {
                        Name = name, PreviousValue = prev, CurrentValue = curr
                    };
                    objEvent.ModifiedProperties.Add(param);
                }
            }
        }

        /// <summary>
        /// Looks up a public Properties property on the runtime type of sourceValue by reflection.
        /// Only when it holds a PSMemberInfoCollection&lt;PSPropertyInfo&gt; are known properties
        /// copied onto the event; null values and unknown names are ignored.
        /// </summary>
        public static void FillDefaultValue(object sourceValue, AdminAuditLogEvent objEvent)
        {
            var objProps = sourceValue.GetType().GetProperty("Properties");

            PSMemberInfoCollection<PSPropertyInfo> objPropsCol = null;

            if (objProps != null)
            {
                objPropsCol = objProps.GetValue(sourceValue) as PSMemberInfoCollection<PSPropertyInfo>;
                if (objPropsCol != null)
                {
                    foreach (PSPropertyInfo prop in objPropsCol)
                    {
                        string sPropName = prop.Name;
                        if (prop.Value == null)
                            continue;
                        string sPropValue = prop.Value.ToString();

                        // Names are compared with ==, which is exact and case-sensitive;
                        // ExternalAccess goes through Convert.ToBoolean, which takes True or False
                        // text in any case and throws FormatException otherwise.
                        if (sPropName == Const.EventProps.Cmdlet)
                            objEvent.Cmdlet = sPropValue;
                        else if (sPropName == Const.EventProps.RunDate)
                        {
                            objEvent.RunDateUTC = sPropValue;
                            // The string form is stored first; a DateTime value replaces it with
                            // UTC text in Const.EventDateTimeFormat.
                            if (prop.Value is DateTime)
                            {
                                DateTime dateTime = (DateTime)prop.Value;
                                objEvent.RunDateUTC = dateTime.ToUniversalTime().ToString(Const.EventDateTimeFormat);
                            }
                        }
                        else if (sPropName == Const.EventProps.ExternalAccess)
                            objEvent.ExternalAccess = Convert.ToBoolean(sPropValue);
                        else if (sPropName == Const.EventProps.ObjectModified)
                            objEvent.ObjectModified = sPropValue;
                        else if (sPropName == Const.EventProps.OriginatingServer)
                            objEvent.OriginatingServer = sPropValue;
                        else if (sPropName == Const.EventProps.Succeeded)
                            objEvent.Succeeded = sPropValue;
                        else if (sPropName == Const.EventProps.Identity)
                            objEvent.Identity = sPropValue;
                        else if (sPropName == Const.EventProps.Error)
                            objEvent.Error = sPropValue;
                        else if (sPropName == Const.EventProps.Caller)
                            objEvent.Caller = sPropValue;
                    }
                }
            }
        }
    }
}
