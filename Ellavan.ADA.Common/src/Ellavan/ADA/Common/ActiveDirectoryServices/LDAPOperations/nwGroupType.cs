/*
 * Turns numeric groupType attribute values into the display values held in a static Hashtable,
 * which the static constructor fills once before any method runs. ProcessGroupType parses the
 * decimal string and scans the table for an equal GroupTypeFlags key. It returns the mapped value
 * as a string, or the input unchanged when nothing matches or parsing fails. The obsolete ref
 * overload does the same for an old and new value pair in one pass.
 */
using System;
using System.Collections;
using System.Diagnostics;
using Ellavan.ADA.Common.Properties;
using Ellavan.Global;
using Ellavan.Utils;

namespace Ellavan.ADA.Common.ActiveDirectoryServices.LDAPOperations
    {
    public class nwGroupType
        {
        /// <summary>
        /// Keys are boxed GroupTypeFlags values and values are AudEventStatus members, read back
        /// with ToString.
        /// </summary>
        private static Hashtable gtypeTable;

        static nwGroupType()
            {
            // initializing the hashtables
            FillGTypeTable();
            }

        private enum GroupTypeFlags : uint
            {
            GTYPE_SECURITY_BUILTIN_LOCAL_GROUP = 0x80000005,
            GTYPE_SECURITY_DOMAIN_LOCAL_GROUP = 0x80000004,
            GTYPE_SECURITY_BUILTIN_GLOBAL_GROUP = 0x80000003,
            GTYPE_SECURITY_GLOBAL_GROUP = 0x80000002,
            GTYPE_DISTRIBUTION_GLOBAL_GROUP = 0x00000002,
            GTYPE_DISTRIBUTION_DOMAIN_LOCAL_GROUP = 0x00000004,
            GTYPE_DISTRIBUTION_UNIVERSAL_GROUP = 0x00000008,
            GTYPE_UNIVERSAL_SECURITY_GROUP = 0x80000008
            }

        public static string ProcessGroupType(string value)
            {
            try
                {
                string uacval = value;

                if (String.IsNullOrEmpty(value))
                    {
                    // An empty value is swapped for the placeholder ("0", which matches no group
                    // type) and then restored below, so the empty input is what gets returned.
                    value = Properties.Resources.STR_NO_GROUP_TYPE;
                    }

                string szUACValue = String.Empty;
                // The loop has no break; the enum values are distinct, so at most one entry
                // assigns szUACValue.
                foreach (DictionaryEntry dict in gtypeTable)
                    {
                    uint uX_Key = Convert.ToUInt32(dict.Key);
                    // Example: "-2147483646" parses to -2147483646, and in the default unchecked
                    // context the cast to uint wraps it to 0x80000002, matching
                    // GTYPE_SECURITY_GLOBAL_GROUP, so the signed and unsigned decimal forms give
                    // the same result; "1" matches nothing and comes back as "1".
                    if ((uint)Convert.ToInt64(value) == uX_Key)
                        {
                        szUACValue = gtypeTable[dict.Key].ToString();
                        }
                    }
                if (value == Properties.Resources.STR_NO_GROUP_TYPE)
                    value = uacval;
                // A mapped value takes precedence over the original input, including over a
                // restored empty one.
                if (!String.IsNullOrEmpty(szUACValue))
                    {
                    value = szUACValue;
                    }
                }
            catch (Exception e)
                {
                // Conversion failures, such as non-numeric text or a number outside the Int64
                // range, are traced, and the current value is returned.
                Trace.TraceInformation(Properties.Resources.STR_ERROR_PARSING_UAC + e.Message);
                }

            return value;
            }


        /// <summary>
        /// Runs the same lookup as the single-value overload on both arguments in one pass over the
        /// table; each ref argument is replaced by its mapped value, kept when unmatched, or
        /// restored to its original empty value when it was empty and the placeholder matched
        /// nothing.
        /// </summary>
        [Obsolete]
        public static void ProcessGroupType(ref string adcd_strOldVal, ref string adcd_strNewVal)
            {
            try
                {
                string szOldUACvalue = adcd_strOldVal;
                string szNewUACvalue = adcd_strNewVal;

                if (String.IsNullOrEmpty(adcd_strOldVal))
                    {
                    adcd_strOldVal = Properties.Resources.STR_NO_GROUP_TYPE;
                    }

                if (String.IsNullOrEmpty(adcd_strNewVal))
                    {
                    adcd_strNewVal = Properties.Resources.STR_NO_GROUP_TYPE;
                    }

                string szOldUACValue = string.Empty;
                string szNewUACValue = string.Empty;
                foreach (DictionaryEntry dict in gtypeTable)
                    {
                    uint uX_Key = Convert.ToUInt32(dict.Key);
                    // Both values are checked against every key, so the old and new lookups are
                    // independent of each other.
                    if ((uint)Convert.ToInt64(adcd_strOldVal) == uX_Key)
                        {
                        szOldUACValue = gtypeTable[dict.Key].ToString();
                        }
                    if ((uint)Convert.ToInt64(adcd_strNewVal) == uX_Key)
                        {
                        szNewUACValue = gtypeTable[dict.Key].ToString();
                        }
                    }
                if (adcd_strOldVal == Properties.Resources.STR_NO_GROUP_TYPE)
                    adcd_strOldVal = szOldUACvalue;
                if (adcd_strNewVal == Properties.Resources.STR_NO_GROUP_TYPE)
                    adcd_strNewVal = szNewUACvalue;
                if (!String.IsNullOrEmpty(szOldUACValue))
                    {
                    adcd_strOldVal = szOldUACValue;
                    }
                if (!String.IsNullOrEmpty(szNewUACValue))
                    {
                    adcd_strNewVal = szNewUACValue;
                    }
                }
            catch (Exception e)
                {
                Trace.TraceInformation(Properties.Resources.STR_ERROR_PARSING_UAC + e.Message);
                }
            }

        /// <summary>
        /// Called only from the static constructor; the null check means a repeat call leaves the
        /// existing table as it is.
        /// </summary>
        private static void FillGTypeTable()
            {
            if (gtypeTable == null)
                {
                gtypeTable = new System.Collections.Hashtable();

                // Each flag is stored once; a new flag needs both a GroupTypeFlags member and a
                // line here, or values carrying it pass through unchanged.
                gtypeTable[GroupTypeFlags.GTYPE_DISTRIBUTION_DOMAIN_LOCAL_GROUP] = AudEventStatus.GroupType_DistributionDomainLocalGroup;      //Distribution, Domain local group. 
                gtypeTable[GroupTypeFlags.GTYPE_DISTRIBUTION_GLOBAL_GROUP] = AudEventStatus.GroupType_DistributionGlobalGroup;                        //Distribution, Global group. 
                gtypeTable[GroupTypeFlags.GTYPE_DISTRIBUTION_UNIVERSAL_GROUP] = AudEventStatus.GroupType_DistributionUniversalGroup;       
                gtypeTable[GroupTypeFlags.GTYPE_SECURITY_BUILTIN_LOCAL_GROUP] = AudEventStatus.GroupType_SecurityBuiltInLocalGroup; 
                gtypeTable[GroupTypeFlags.GTYPE_SECURITY_BUILTIN_GLOBAL_GROUP] =AudEventStatus.GroupType_SecurityBuiltInGlobalGroup;         //Security, Built-in global group. 
                gtypeTable[GroupTypeFlags.GTYPE_SECURITY_DOMAIN_LOCAL_GROUP] = AudEventStatus.GroupType_SecurityDomainLocalGroup;          //Security, Domain local group. 
                gtypeTable[GroupTypeFlags.GTYPE_SECURITY_GLOBAL_GROUP] = AudEventStatus.GroupType_SecurityGlobalGroup;                           //Security, Global group. 
                gtypeTable[GroupTypeFlags.GTYPE_UNIVERSAL_SECURITY_GROUP] = AudEventStatus.GroupType_SecurityUniversalGroup;                                //Security, Universal group.
                }
            }
        }
    }
