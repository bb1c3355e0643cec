/*
 * String helpers that reshape permission values from admin audit log events for display. They
 * replace the account after a backslash with Self, spell out positional folder-permission fields,
 * drop domain prefixes, and keep only the text after the last "Object: ".
 */
using System;
using System.Security.Principal;
using System.Diagnostics;

namespace Ellavan.ADA.Common.Exchange2010
{
    public class AALPropValsParsers
    {
        internal static string StripDomain(string recipientName)
        {
            string parsedRecipientName = recipientName;
            int pos = recipientName.IndexOf(@"\");
            if (pos > -1)
            {
                parsedRecipientName = recipientName.Substring(0, pos) + "\\Self";
            }
            return parsedRecipientName;
        }


        /// <summary>
        /// Each ';' entry is a comma list in which a field's position names its right. Each
        /// non-empty field becomes value-right, separated by ", ", and the entry's final comma
        /// becomes ';'. Example: "a,b,c" yields "a-Read, b-Create, c-WriteOwned;". Entries are
        /// joined with no separator; an entry whose fields are all empty adds nothing.
        /// </summary>
        internal static string ConvertPropertyValues (string fPermValue)
        {
            string result = string.Empty;
            string[] arr = fPermValue.Split(new char[] {';'});
            for (int i = 0; i < arr.Length; i++)
            {
                string tmp = string.Empty;
                string[] arrTmp = arr[i].Split(new char[] {','});
                for (int j = 0; j < arrTmp.Length; j++)
                {
                    try
                    {
                        if (!string.IsNullOrEmpty(arrTmp[j]))
                        {
                            tmp += mail2010Translator(j, arrTmp[j]) + ", ";
                        }
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceError(string.Format("Concrete propValue :{0} , in all: {1} can't be converted", arrTmp[j],fPermValue, ex.Message));
                    }
                }
                if (!string.IsNullOrEmpty(tmp))
                {
                    tmp = tmp.Trim();
                    // After Trim the last character is the trailing comma, which is replaced by
                    // ';'.
                    char[] trimmed = tmp.ToCharArray();
                    trimmed[tmp.Length-1] = ";".ToCharArray()[0];
                    tmp = new string (trimmed);
                }
                result += tmp; 
            }
            return result;
        }

        /// <summary>
        /// Positions 0 to 6, 8 and 9 get a right-name suffix. Position 7 and any other position
        /// give an empty string, which ConvertPropertyValues still follows with ", ".
        /// </summary>
        private static string mail2010Translator(int id, string val)
        {
            string result = string.Empty;
            switch (id)
            {
                case 0:
                    result = string.Format("{0}-Read", val);
                    break;

                case 1:
                    result = string.Format("{0}-Create", val);
                    break;

                case 2:
                    result = string.Format("{0}-WriteOwned", val);
                    break;

                case 3:
                    result = string.Format("{0}-WriteAny", val);
                    break;

                case 4:
                    result = string.Format("{0}-DeleteOwned", val);
                    break;

                case 5:
                    result = string.Format("{0}-DeleteAny", val);
                    break;

                case 6:
                    result = string.Format("{0}-CreateSubFolders", val);
                    break;

                case 8:
                    result = string.Format("{0}-FolderOwner", val);
                    break;

                case 9:
                    result = string.Format("{0}-FolderContact", val);
                    break;

                case 7:
                    break;
            }
            return result;
        }


        /// <summary>
        /// Splits on ';' and drops empty entries, then removes everything up to and including each
        /// entry's first backslash. The entries are joined with ", ", so "D\a;D\b;" gives "a, b".
        /// </summary>
        internal static string RemoveEntryPrefixes(string sendAsValue)
        {
            string result = string.Empty;
            string[] arr = sendAsValue.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);          

            for (int i = 0; i < arr.Length; i++)
            {
                string recipientSid = arr[i];
                int pos = recipientSid.IndexOf(@"\");
                if (pos > -1)
                {
                    arr[i] = recipientSid.Substring(pos + 1);
                    Trace.TraceInformation("{0} was parsed to {1}", recipientSid, arr[i]);
                }
            }
            result = String.Join(", ", arr);
            Trace.TraceInformation("After add method " + result);
            return result;
        }

        /// <summary>
        /// Returns the text after the last "Object: ", so "Object: Foo" yields
        /// "Foo".
        /// </summary>
        internal static string TrimAfterLastTag(string val)
        {
            int pos = val.LastIndexOf("Object: ");
            if (pos > -1)
                return val.Substring(pos + "Object: ".Length);
            else
                return val;
        }
    }
}
