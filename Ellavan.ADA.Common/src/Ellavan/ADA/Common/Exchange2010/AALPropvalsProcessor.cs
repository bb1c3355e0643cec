using System;

namespace Ellavan.ADA.Common.Exchange2010
{
    public class AALPropvalsProcessor
    {
        /// <summary>
        /// Converts GUIDs to human-readble format.
        /// </summary>
        /// <param name="keyMappingValue">String to be replaced.</param>
        /// <returns>String with GUIDs replaced by human-readable names.</returns>
        public static string ProcessKeyMapping(string domainName, string keyMappingValue)
        {
            string result = string.Empty;

            // Every non-empty ';' entry needs at least 7 comma fields. If one entry falls short,
            // the whole input is returned unchanged.
            string[] arr = keyMappingValue.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

            foreach (string item in arr)
            {
                string[] arrItem = item.Split(new char[] { ',' });
                string userSid;
                if (arrItem.Length >= 7)
                {
                    userSid = arrItem[6];
                }
                else
                {
                    return keyMappingValue;
                }

                if (!string.IsNullOrEmpty(userSid))
                {
                    // The seventh field is replaced by a name looked up in domainName; each
                    // rebuilt entry ends with ';'.
                    arrItem[6] = AALUtils.GetObjectNameByObjectGUID(userSid, domainName);

                }
                result += string.Join(",", arrItem) + ";";
            }
            return result;
        }
    }

}
