/*
 * Pulls records out of a binary blob by searching it for an ASCII type name and stepping back to a
 * header byte before the match. It then reads field names and one or more value records with
 * BinaryReader into string dictionaries. ExtractData drives this through the search, compare,
 * copy, bracket-stripping and readData helpers. UpdateEvent turns the resulting dictionaries into
 * source folders and items appended to an event. Malformed headers yield null, while reading past
 * the buffer's end throws EndOfStreamException.
 */
namespace Ellavan.NOMBA.Powershell.Helper
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    public class DataExtractor
    {
        public static Boolean CompareByteArray(Byte[] bArrayIn, Byte[] bArrayToCmp, Int32 iOffset)
        {
            // The pattern must fit wholly inside the input from iOffset; e.g. a 3-byte pattern at
            // offset 8 of a 10-byte array would need bytes 8 to 10 and is rejected. An empty
            // pattern matches at any offset up to the input length.
            if (bArrayToCmp.GetLength(0) + iOffset > bArrayIn.GetLength(0))
            {
                return false;
            }

            for (int i = 0; i < bArrayToCmp.GetLength(0); i++)
            {
                var currentByteIn = bArrayIn[i + iOffset];
                var currentByteCmp = bArrayToCmp[i];
                if (currentByteIn != currentByteCmp)
                {
                    return false;
                }
            } 

            return true;
        }
        public static Int32 LookStringInByteArray(String str, Byte[] bArray, Int32 iStartIndex)
        {
            Int32 res;

            // Encoding.ASCII turns each non-ASCII character into '?', so only ASCII names can be
            // found exactly.
            Byte[] bArrayToCmp = Encoding.ASCII.GetBytes(str);
            if (bArrayToCmp.GetLength(0) + iStartIndex > bArray.GetLength(0))
            {
                res = -1;
            }
            else
            {
                // iLength counts the candidate start positions. Example: a 10-byte array, start 2
                // and a 3-byte pattern give 6 positions, the last at index 7, covering bytes 7 to
                // 9; the result is an absolute index into bArray.
                int iLength = bArray.GetLength(0) - iStartIndex - bArrayToCmp.GetLength(0) + 1;

                for (Int32 i = 0; i < iLength; i++)
                {
                    Boolean bResult = DataExtractor.CompareByteArray(bArray, bArrayToCmp, iStartIndex + i);
                    if (bResult)
                    {
                        res = iStartIndex + i;
                        return res;
                    }
                }
                res = -1;
            }

            return res;
        }
        public static void CopyArray(Byte[] bArraySource, Int32 iStartCopyFrom, ref Byte[] bArrayTarget)
        {
            // The target is replaced by a new array holding everything from iStartCopyFrom to the
            // end, e.g. start 4 of a 10-byte source gives 6 bytes.
            Int32 iLength = bArraySource.GetLength(0) - iStartCopyFrom;
            bArrayTarget = new Byte[iLength];
            for (Int32 i = 0; i < iLength; i++)
            {
                bArrayTarget[i] = bArraySource[i + iStartCopyFrom];
            }
        }

        private static Dictionary<String, String> readData(BinaryReader reader, String[] strNameArray)
        {
            Int32 iLength, iLenToRead;
            Dictionary<String, String> dicResult = new Dictionary<string, string>();

            iLength = strNameArray.GetLength(0);
            for (int i = 0; i < iLength; i++)
            {
                // Each value starts with a one-byte tag. Tag 6 is an Int32 followed by a string,
                // tag 9 is an Int32 stored as empty text, and tag 10 is empty text with no further
                // bytes. Any other tag returns null so the caller rejects the record.
                Byte bType = reader.ReadByte();

                if (6 == bType)
                {
                    iLenToRead = reader.ReadInt32();
                    // The string's length comes from BinaryReader.ReadString's own 7-bit encoded
                    // prefix, and the preceding Int32 only advances the stream.
                    dicResult[strNameArray[i]] = reader.ReadString();

                }
                else if (9 == bType)
                {
                    iLenToRead = reader.ReadInt32();
                    dicResult[strNameArray[i]] = "";
                }
                else if (10 == bType)
                {
                    dicResult[strNameArray[i]] = "";
                }
                else
                {
                    return null;
                }
            }
            return dicResult;
        }
        /// <summary>
        /// Keeps the text after the first '[' and then cuts it at the first ']' in what remains.
        /// Example: "a[b]c" becomes "b]c" and then "b"; a name without brackets is returned
        /// unchanged.
        /// </summary>
        private static string _removeBrakets(string strName)
        {
            Int32 iIndex;
            iIndex = strName.IndexOf("[");
            if (iIndex >= 0)
            {
                strName = strName.Substring(iIndex + 1);
            }

            iIndex = strName.IndexOf("]");
            if (iIndex >= 0)
            {
                strName = strName.Substring(0, iIndex);
            }

            return strName;
        }

        /// <summary>
        /// strTypeName - "Ellavan.ADA.Powershell.Helper.MailboxAuditLog.UpdateDestinationInfoV2"
        /// </summary>
        public static List<Dictionary<String, String>> ExtractData(String strTypeName, Byte[] bData)
        {
            // Returns null when the name is never found with a 4 or 5 header byte, when the header
            // declares no fields, or when a field-type byte or the first record is malformed;
            // otherwise it returns a list with at least one dictionary.
            List<Dictionary<String, String>> dicResult = null;

            int iIndex;
            Dictionary<String, String> dicOneReadElement;
            int i;
            Byte[] bArray = null;

            for (iIndex = 0; iIndex != -1; iIndex++)
            {
                // Each search resumes at iIndex, and the loop's increment steps past a rejected
                // match, so later occurrences are still tried.
                iIndex = DataExtractor.LookStringInByteArray(strTypeName, bData, iIndex);
                if (iIndex < 0)
                {
                    break;
                }

                // The header byte sits six bytes before the name: one tag byte, a four-byte Int32,
                // then a one-byte string length prefix. Example: a name found at index 20 puts the
                // tag at 14, the Int32 at 15 to 18 and the length at 19. A one-byte prefix holds
                // only for names shorter than 128 bytes.
                int iLenByteIndex = iIndex - 1 - 4 - 1;
                if (iLenByteIndex < 0)
                {
                    continue;
                }

                Byte bTypeType = bData[iLenByteIndex];
                if (4 == bTypeType || 5 == bTypeType)
                {
                    DataExtractor.CopyArray(bData, iLenByteIndex, ref bArray);
                    break;
                }
                continue;
            }
            if (iIndex == -1 || bArray == null)
            {
                return null;
            }

        
            using (MemoryStream stream = new MemoryStream(bArray))
            {
                BinaryReader reader = new BinaryReader(stream);
                Byte bObjType = reader.ReadByte();
                // This Int32 is kept because the second Int32 of every continuation record must
                // match it.
                int iStructNamesFieldCount1 = reader.ReadInt32();
                String sTypeID = reader.ReadString();
                int iStructFieldCount = reader.ReadInt32();
                if (iStructFieldCount <= 0)
                {
                    return null;
                }

                String[] strFieldNameArray = new string[iStructFieldCount];
                for (i = 0; i < iStructFieldCount; i++)
                {
                    strFieldNameArray[i] = _removeBrakets(reader.ReadString());
                }

                for (i = 0; i < iStructFieldCount; i++)
                {
                    // One byte per field must equal 1; any other value rejects the whole blob.
                    Byte bFieldTypeHeader = reader.ReadByte();
                    if (1 != bFieldTypeHeader)
                    {
                        return null;
                    }
                }

                // A type 5 header carries one more Int32 before the values, which is skipped.
                if (5 == bObjType)
                {
                    reader.ReadInt32();
                }

                dicOneReadElement = readData(reader, strFieldNameArray);
                if (dicOneReadElement == null)
                {
                    return null;
                }

                dicResult = new List<Dictionary<String, String>>();
                dicResult.Add(dicOneReadElement);
  
                while (true)
                {
                    // Further records follow while the flag byte is 1. A length mismatch or a bad
                    // tag in readData ends the list but keeps the records already read.
                    Byte bContinueFlag = reader.ReadByte();
                    if (1 != bContinueFlag)
                    {
                        break;
                    }
                    Int32 iTotalLength = reader.ReadInt32();
                    Int32 iLenForListOfProp = reader.ReadInt32();
                    if (iLenForListOfProp != iStructNamesFieldCount1)
                    {
                        break;
                    }

                    Dictionary<String, String> dicTempResultItem = readData(reader, strFieldNameArray);
                    if (dicTempResultItem == null)
                    {
                        break;
                    }
                    dicResult.Add(dicTempResultItem);
                }
            }

            return dicResult;
        }

        public static void UpdateEvent(MailboxAuditLogEvent objEvent, List<Dictionary<String, String>> lstSourceFolders, List<Dictionary<String, String>> lstSourceItems)
        {
            // A null list is skipped; entries are appended to the event's existing collections,
            // which must be non-null.
            if (lstSourceFolders != null)
            {
                foreach (var c in lstSourceFolders)
                {
                    String strId, strTmp;
                    // Entries without a PathName key are skipped.
                    if (!c.TryGetValue("PathName", out strId) || !c.TryGetValue("PathName", out strTmp))
                    {
                        continue;
                    }

                    MailboxAuditLogFolder sourceFolder = new MailboxAuditLogFolder();
                    sourceFolder.Id = strId;
                    sourceFolder.PathName = strTmp;
                    objEvent.SourceFolders.Add(sourceFolder);
                }
            }

            if (lstSourceItems != null)
            {
                foreach (var d in lstSourceItems)
                {
                    String strId, strSubj, strFolderPath;
                    // An entry missing any of the three keys is skipped, so a partial dictionary
                    // adds nothing.
                    if (!d.TryGetValue("SourceItemId", out strId) || !d.TryGetValue("SourceItemSubject", out strSubj) || !d.TryGetValue("SourceItemFolderPathName", out strFolderPath))
                    {
                        continue;
                    }

                    MailboxAuditLogSourceItem sourceItem = new MailboxAuditLogSourceItem();
                    sourceItem.SourceItemId = strId;
                    sourceItem.SourceItemSubject = strSubj;
                    sourceItem.SourceItemFolderPathName = strFolderPath;
                    objEvent.SourceItems.Add(sourceItem);
                }
            }
        }
    }
}
