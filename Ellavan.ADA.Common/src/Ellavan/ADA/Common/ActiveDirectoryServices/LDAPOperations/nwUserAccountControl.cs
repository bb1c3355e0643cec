/*
 * Turns a numeric userAccountControl value into readable text and tests single bits of it. A
 * static Hashtable maps each ADS_USER_FLAG member to a label; the static constructor builds it,
 * and it is rebuilt only if found null. ProcessUAC lists the label of every set flag for one
 * value. The ref overload reports only the flags that differ between two values. ProcessDirsyncUAC
 * strips two flag names from such comma-separated lists to decide whether anything else changed,
 * while IsAccountDisabled, IsUserAccount and CheckAccountFlag test bits directly without the
 * labels.
 */
using System;
using System.Collections;
namespace Ellavan.ADA.Common.ActiveDirectoryServices.LDAPOperations
{
    public class nwUserAccountControl
    {
        /// <summary>
        /// Keys are boxed ADS_USER_FLAG values, not ints, so lookups must use the enum type; a
        /// boxed int key does not compare equal and finds nothing.
        /// </summary>
        private static Hashtable _cachedDefinitions;
        static nwUserAccountControl()
        {
            InitializeCachedDefinitions();
        }

        /// <summary>
        /// Joins the label of every bit set in sValue with ", ", then appends the enabled text when
        /// the disabled label is absent. Labels come out in Hashtable enumeration order, not bit
        /// order. Example: "514" (0x202) sets 0x200 and 0x2, giving "Normal account" and "Account
        /// is Disabled" and no enabled text, while "512" gives "Normal account, Account is
        /// Enabled". Non-numeric or out-of-range text makes Convert.ToInt32 throw, which is traced
        /// and yields an empty string.
        /// </summary>
        public static string ProcessUAC(string sValue)
        {
            string ret = null;
            string sResult;
            try
            {
                InitializeCachedDefinitions();

                // Null or empty input is read as 0, so no flag matches and the result holds only
                // the appended enabled text.
                if (string.IsNullOrEmpty(sValue))
                {
                    sValue = "0";
                }
                    
                ret = string.Empty;
                foreach (System.Collections.DictionaryEntry de in _cachedDefinitions)
                {
                    int iFlag = Convert.ToInt32(de.Key);
                    if ((Convert.ToInt32(sValue) & iFlag) != 0) //is flag set?
                        ret += (String.IsNullOrEmpty(ret) ? String.Empty : ", ") + _cachedDefinitions[de.Key];
                }

                // Searches the joined text for the disabled label rather than testing bit 0x2
                // again.
                if (!ret.Contains(_cachedDefinitions[ADS_USER_FLAG.ADS_UF_ACCOUNTDISABLE].ToString()))
                {
                    ret += ", Account is Enabled";
                }

                sResult = ret;
            }
            catch (Exception error)
            {
                System.Diagnostics.Trace.TraceInformation(Properties.Resources.STR_ERROR_PARSING_UAC + error.Message);
                sResult = string.Empty;
            }
            return sResult;
        }

        /// <summary>
        /// Replaces both ref values with the labels of the flags that changed: a bit set only in
        /// the old value goes to oldVal's list, a bit set only in the new value goes to newVal's
        /// list, and bits equal on both sides are dropped. Example: old "512", new "514" differ
        /// only in 0x2, so oldVal becomes "" and newVal "Account is Disabled". If either side does
        /// not parse as Int32, both are returned unchanged. Relies on the table the static
        /// constructor built, since it does not call InitializeCachedDefinitions.
        /// </summary>
        public static void ProcessUAC(ref string oldVal, ref string newVal)
        {
            string oldResult, newResult;
            try
            {
                if (!(Int32TryParse(oldVal) && Int32TryParse(newVal)))
                {
                    return;
                }

                if (string.IsNullOrEmpty(oldVal))
                {
                    oldVal = "0";
                }
                    
                if (string.IsNullOrEmpty(newVal))
                {
                    newVal = "0";
                }
                    
                oldResult = string.Empty;
                newResult = string.Empty;
                foreach (DictionaryEntry de in _cachedDefinitions)
                {
                    int iFlag = Convert.ToInt32(de.Key);
                    if ((Convert.ToInt32(oldVal) & iFlag) != (Convert.ToInt32(newVal) & iFlag))
                    {
                        if ((Convert.ToInt32(oldVal) & iFlag) != 0)
                            oldResult += (String.IsNullOrEmpty(oldResult) ? String.Empty : ", ") + _cachedDefinitions[de.Key];
                        else
                            newResult += (String.IsNullOrEmpty(newResult) ? String.Empty : ", ") + _cachedDefinitions[de.Key];
                    }
                }
                // Both ref values are written together after the whole loop, so an exception
                // inside it leaves the caller's strings untouched.
                oldVal = oldResult; newVal = newResult;

            }
            catch (Exception error)
            {
                System.Diagnostics.Trace.TraceInformation(Properties.Resources.STR_ERROR_PARSING_UAC + error.Message);
            }
        }

        /// <summary>
        /// Splits each side on commas, trims the items and removes the enum names
        /// "ADS_UF_PASSWD_NOTREQD" and "ADS_UF_ACCOUNTDISABLE" (the members' ToString, not the
        /// table labels), then rejoins with ", ". Returns true when nothing else remains on either
        /// side; null or empty sides are left as they are and count as empty. Example: new
        /// "ADS_UF_ACCOUNTDISABLE, ADS_UF_LOCKOUT" keeps "ADS_UF_LOCKOUT", so the result is false.
        /// </summary>
        public static bool ProcessDirsyncUAC(ref string oldVal, ref string newVal)
        {
            System.Collections.Generic.List<string> tmpNewFlags, tmpOldFlags;
            int i, j;

            string Userpassnotreq = ADS_USER_FLAG.ADS_UF_PASSWD_NOTREQD.ToString();
            string accountDisable = ADS_USER_FLAG.ADS_UF_ACCOUNTDISABLE.ToString();

            if (!string.IsNullOrEmpty(newVal))
            {
                tmpNewFlags = new System.Collections.Generic.List<string>(newVal.Split(','));
                for (i = 0; i < tmpNewFlags.Count; i++)
                {
                    tmpNewFlags[i] = tmpNewFlags[i].Trim();
                }
                // List.Remove drops only the first match, so a name that appears twice still
                // leaves one copy.
                tmpNewFlags.Remove(Userpassnotreq);
                tmpNewFlags.Remove(accountDisable);

                newVal = MultiValue.MultiValueToString(tmpNewFlags, ", ", false);
            }

            if (!string.IsNullOrEmpty(oldVal))
            {
                tmpOldFlags = new System.Collections.Generic.List<string>(oldVal.Split(','));
                for (j = 0; j < tmpOldFlags.Count; j++)
                {
                    tmpOldFlags[j] = tmpOldFlags[j].Trim();
                }
                tmpOldFlags.Remove(Userpassnotreq);
                tmpOldFlags.Remove(accountDisable);

                oldVal = MultiValue.MultiValueToString(tmpOldFlags, ", ", false);
            }
            if (string.IsNullOrEmpty(newVal) && string.IsNullOrEmpty(oldVal))
                return true;

            return false;
        }

        public static bool IsAccountDisabled(int value)
        {
            return CheckAccountFlag(value, ADS_USER_FLAG.ADS_UF_ACCOUNTDISABLE);
        }

        public static bool IsUserAccount(int value)
        {
            return CheckAccountFlag(value, ADS_USER_FLAG.ADS_UF_NORMAL_ACCOUNT);
        }

        /// <summary>
        /// True only when every bit of flag is set in value. Example: 514 &amp; 2 == 2, so
        /// IsAccountDisabled(514) is true, and IsUserAccount(514) is true because 514 &amp; 512 ==
        /// 512.
        /// </summary>
        public static bool CheckAccountFlag(int value, ADS_USER_FLAG flag)
        {
            InitializeCachedDefinitions();

            int intFlag = (int)flag;
            return ((value & intFlag) == intFlag);
        }

        /// <summary>
        /// Builds the table with one entry for each of the 31 enum members, but only when the field
        /// is null; the static constructor's call builds it, and later calls find it set and
        /// return.
        /// </summary>
        private static void InitializeCachedDefinitions()
        {
            if (_cachedDefinitions == null)
            {
                _cachedDefinitions = new Hashtable();

                {
                    _cachedDefinitions[ADS_USER_FLAG.ADS_UF_SCRIPT] = "Script";
                    _cachedDefinitions[ADS_USER_FLAG.ADS_UF_ACCOUNTDISABLE] = "Account is Disabled";
                    _cachedDefinitions[ADS_USER_FLAG.Reserved4] = "x4";
                    _cachedDefinitions[ADS_USER_FLAG.ADS_UF_HOMEDIR_REQUIRED] = "HOMEDIR_REQ";
                    _cachedDefinitions[ADS_USER_FLAG.ADS_UF_LOCKOUT] = "Account is Locked ";
                    _cachedDefinitions[ADS_USER_FLAG.ADS_UF_PASSWD_NOTREQD] = "Password is not required";
                    _cachedDefinitions[ADS_USER_FLAG.ADS_UF_PASSWD_CANT_CHANGE] = "Can't change Password";
                    _cachedDefinitions[ADS_USER_FLAG.ADS_UF_ENCRYPTED_TEXT_PASSWORD_ALLOWED] = "Allow Encrypted Text Password";
                    _cachedDefinitions[ADS_USER_FLAG.ADS_UF_TEMP_DUPLICATE_ACCOUNT] = "Local User";
                    _cachedDefinitions[ADS_USER_FLAG.ADS_UF_NORMAL_ACCOUNT] = "Normal account";
                    _cachedDefinitions[ADS_USER_FLAG.Reserved1024] = "x400";
                    _cachedDefinitions[ADS_USER_FLAG.ADS_UF_INTERDOMAIN_TRUST_ACCOUNT] = "Permit to trust account ";
                    _cachedDefinitions[ADS_USER_FLAG.ADS_UF_WORKSTATION_TRUST_ACCOUNT] = "Machine trust account";
                    _cachedDefinitions[ADS_USER_FLAG.ADS_UF_SERVER_TRUST_ACCOUNT] = "Server trust account ";
                    _cachedDefinitions[ADS_USER_FLAG.Reserved16384] = "x4000";
                    _cachedDefinitions[ADS_USER_FLAG.Reserved32768] = "x8000";
                    _cachedDefinitions[ADS_USER_FLAG.ADS_UF_DONT_EXPIRE_PASSWD] = "Password Never expires";
                    _cachedDefinitions[ADS_USER_FLAG.ADS_UF_MNS_LOGON_ACCOUNT] = "MNS Logon account";
                    _cachedDefinitions[ADS_USER_FLAG.ADS_UF_SMARTCARD_REQUIRED] = "Smart Card Required";
                    _cachedDefinitions[ADS_USER_FLAG.ADS_UF_TRUSTED_FOR_DELEGATION] = "Trusted for Delegation";
                    _cachedDefinitions[ADS_USER_FLAG.ADS_UF_NOT_DELEGATED] = "Account is sensitive and cannot be delegated";
                    _cachedDefinitions[ADS_USER_FLAG.ADS_UF_USE_DES_KEY_ONLY] = "Only DES Encryption is allowed";
                    _cachedDefinitions[ADS_USER_FLAG.ADS_UF_DONT_REQUIRE_PREAUTH] = "Pre-Authentication is not required";
                    _cachedDefinitions[ADS_USER_FLAG.ADS_UF_PASSWORD_EXPIRED] = "Password Expired";
                    _cachedDefinitions[ADS_USER_FLAG.ADS_UF_TRUSTED_TO_AUTHENTICATE_FOR_DELEGATION] = "Account is trusted to Authenticate for Delegation";
                    _cachedDefinitions[ADS_USER_FLAG.Reserved33554432] = "x2000000";
                    _cachedDefinitions[ADS_USER_FLAG.Reserved67108864] = "x4000000";
                    _cachedDefinitions[ADS_USER_FLAG.Reserved134217728] = "x8000000";
                    _cachedDefinitions[ADS_USER_FLAG.Reserved268435456] = "x10000000";
                    _cachedDefinitions[ADS_USER_FLAG.Reserved536870912] = "x20000000";
                    _cachedDefinitions[ADS_USER_FLAG.Reserved1073741824] = "x40000000";
                }
            }
        }

        /// <summary>
        /// Each member is one bit of the 32-bit value, from 0x1 up to 0x40000000; bit 0x80000000
        /// has no member, so it never gets a label.
        /// </summary>
        public enum ADS_USER_FLAG
        {
            ADS_UF_SCRIPT = 0x00000001,
            ADS_UF_ACCOUNTDISABLE = 0x00000002,
            Reserved4 = 0x00000004,
            ADS_UF_HOMEDIR_REQUIRED = 0x00000008,
            ADS_UF_LOCKOUT = 0x00000010,
            ADS_UF_PASSWD_NOTREQD = 0x00000020,
            ADS_UF_PASSWD_CANT_CHANGE = 0x00000040,
            ADS_UF_ENCRYPTED_TEXT_PASSWORD_ALLOWED = 0x00000080,
            ADS_UF_TEMP_DUPLICATE_ACCOUNT = 0x00000100,
            ADS_UF_NORMAL_ACCOUNT = 0x00000200,
            Reserved1024 = 0x00000400,
            ADS_UF_INTERDOMAIN_TRUST_ACCOUNT = 0x00000800,
            ADS_UF_WORKSTATION_TRUST_ACCOUNT = 0x00001000,
            ADS_UF_SERVER_TRUST_ACCOUNT = 0x00002000,
            Reserved16384 = 0x00004000,
            Reserved32768 = 0x00008000,
            ADS_UF_DONT_EXPIRE_PASSWD = 0x00010000,
            ADS_UF_MNS_LOGON_ACCOUNT = 0x00020000,
            ADS_UF_SMARTCARD_REQUIRED = 0x00040000,
            ADS_UF_TRUSTED_FOR_DELEGATION = 0x00080000,
            ADS_UF_NOT_DELEGATED = 0x00100000,
            ADS_UF_USE_DES_KEY_ONLY = 0x00200000,
            ADS_UF_DONT_REQUIRE_PREAUTH = 0x00400000,
            ADS_UF_PASSWORD_EXPIRED = 0x00800000,
            ADS_UF_TRUSTED_TO_AUTHENTICATE_FOR_DELEGATION = 0x01000000,
            Reserved33554432 = 0x02000000,
            Reserved67108864 = 0x04000000,
            Reserved134217728 = 0x08000000,
            Reserved268435456 = 0x10000000,
            Reserved536870912 = 0x20000000,
            Reserved1073741824 = 0x40000000
        }

        /// <summary>
        /// Reports only whether value parses as an Int32; null, empty, non-numeric or out-of-range
        /// text gives false, and the parsed number is discarded.
        /// </summary>
        private static bool Int32TryParse(string value)
        {
            int parsedValue = 0;
            return Int32.TryParse(value, out parsedValue);
        }
    }
}
