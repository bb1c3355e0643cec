using System;
using System.Collections.Generic;
using System.Diagnostics;
using Ellavan.ADA.Common.Exchange2010;
using Ellavan.Common.Services;

namespace Ellavan.ADA.Common.AAL
{
    /// <summary>
    /// translates Get-* cmdlet parameters from various formats into DistinguishedName
    /// </summary>
    public class AALNameTranslator
    {
        /// <summary>
        /// convert paramenters (NT4, DN, ADPATHS) to NT4
        /// </summary>
        /// <param name="aal_name">name to search for (NT4, DN or ADPATH)</param>
        /// <param name="ev">AAL form to search</param>
        /// <returns>value for NT4 when found</returns>
        public static string ConvertAalName_ToNT4(string aal_name, Ellavan.ADA.Common.Exchange2010.AALResult._Event ev)
        {
            // The input is kept unchanged so the trace can show the value before and after
            // conversion.
            string aal_name_ad = aal_name;
            List<string> list_multival = new List<string>(DeMultival(aal_name));
            // Each ';'-separated value is converted on its own, and a value with no match keeps
            // its original text rather than being dropped.
            for (int i = 0; i < list_multival.Count; i++)
            {
                string val = list_multival[i];

                val = ConvertAalName_ToNT4_formatted(ev, val);

                if (!string.IsNullOrEmpty(val))
                    list_multival[i] = val;
            }

            // The values are joined again with ';'. Empty entries were removed by DeMultival, so
            // "a;;b" comes back as "a;b" even when nothing converts.
            aal_name = string.Join(";", list_multival.ToArray());

            Trace.TraceInformation("NT4 of {0} is {1}", aal_name_ad, aal_name);
            return aal_name;

        }

        /// <summary>
        /// convert paramenters (NT4, DN, ADPATHS) to DN
        /// </summary>
        /// <param name="aal_name">name to search for (NT4, DN or ADPATH)</param>
        /// <param name="ev">AAL form to search</param>
        /// <returns>value for DN when found</returns>
        public static string ConvertAalName_ToDN(string aal_name, Ellavan.ADA.Common.Exchange2010.AALResult._Event ev)
        {
            string aal_name_ad = aal_name;

            List<string> list_multival = new List<string>(DeMultival(aal_name));
            for (int i = 0; i < list_multival.Count; i++)
            {
                string val = list_multival[i];
                val = ConvertAalName_ToDN_formatted(ev, val);
                if (!string.IsNullOrEmpty(val))
                    list_multival[i] = val;

            }

            aal_name = string.Join(";", list_multival.ToArray());

            Trace.TraceInformation("DN of {0} is {1}", aal_name_ad, aal_name);
            return aal_name;
        }



        /// <summary>
        /// convert paramenters (NT4, DN, ADPATHS) to NT4
        /// </summary>
        /// <param name="ev">AAL form to search</param>
        /// <param name="aal_name">name to search for (NT4, DN or ADPATH)</param>
        /// <returns>value for NT4 when found</returns>
        private static string ConvertAalName_ToNT4_formatted(Exchange2010.AALResult._Event ev, string aal_name)
        {
            bool bFound = false;
            //search NT4 format
            if (null != ev.UserNT4)
            {
                foreach (Exchange2010.AALResult._Event._UserFormat uf in ev.UserNT4.Users)
                {
                    // The first entry whose name matches case-insensitively wins, and an entry
                    // with a null Name would throw.
                    if (uf.Name.ToLower() == aal_name.ToLower())
                    {
                        aal_name = uf.Value;
                        bFound = true;
                        break;
                    }
                }
            }

            if (!bFound)
            {
                // An empty string, not null, signals "not found" despite the trace text; the
                // callers test with IsNullOrEmpty.
                aal_name = string.Empty;
                Trace.TraceInformation("NAME NOT FOUND IN AAL EVENT, RETURNING NULL");
            }
            return aal_name;
        }

        /// <summary>
        /// convert paramenters (NT4, DN, ADPATHS) to DN
        /// </summary>
        /// <param name="ev">AAL form to search</param>
        /// <param name="aal_name">name to search for (NT4, DN or ADPATH)</param>
        /// <returns>value for DN when found</returns>
        private static string ConvertAalName_ToDN_formatted(Exchange2010.AALResult._Event ev, string aal_name)
        {
            bool bFound = false;

            //search DN format
            if (null != ev.UserDN)
            {
                foreach (Exchange2010.AALResult._Event._UserFormat uf in ev.UserDN.Users)
                {
                    if (uf.Name.ToLower() == aal_name.ToLower())
                    {
                        aal_name = uf.Value;
                        bFound = true;
                        break;
                    }
                }
            }

            if (!bFound)
            {
                aal_name = string.Empty;
                Trace.TraceInformation("NAME NOT FOUND IN AAL EVENT, RETURNING NULL");
            }
            return aal_name;
        }

        /// <summary>
        /// converts multi value AAL parameter string into array list
        /// </summary>
        public static string[] DeMultival(string multival)
        {
            // An empty string gives an empty array, so the callers return an empty string. A null
            // input throws.
            return multival.Split( new string[]{";"}, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// remove NT4 account from permissions string (for report)
        /// </summary>
        public static string RemoveNt4AccountFromPermissionString(string permission)
        {
            // Null, empty, or text without ':' is returned as is.
            if (string.IsNullOrEmpty(permission) || !permission.Contains(":"))
                return permission;

            // Splitting on single spaces keeps empty tokens, so runs of spaces survive the Join
            // below.
            string[] parts = permission.Split(' ');
            List<string> permissions = new List<string>(parts.Length);
            foreach(string s in parts)
            {
                if (s.Contains(":"))
                {
                    // Only tokens containing ':' are treated as accounts and reduced to the user
                    // name.
                    Account account = new Account(s);
                    permissions.Add(account.UserName);
                }
                else
                {
                    permissions.Add(s);
                }
            }

            return String.Join(" ", permissions.ToArray());
        }
    }
}
