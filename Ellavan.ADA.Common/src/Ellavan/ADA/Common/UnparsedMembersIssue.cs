/*
 * Writes diagnostic trace lines about group "member" changes, but only while a registry switch is
 * on. TraceValues lists every group member change in a change set between START and END markers.
 * The two per-member methods each log one change with a BEFORE or AFTER label. Every public entry
 * point reads OptionEnabled afresh, so changing the registry value takes effect on the next call.
 */
using System;
using System.Diagnostics;
using Ellavan.ADA.Common.Registry;

namespace Ellavan.ADA.Common
{
    public class UnparsedMembersIssue
    {
        public static void TraceValues(ADChanges changes)
        {
            // OptionEnabled is tested last, so the registry is not queried when there are no
            // changes to report.
            if (changes != null && changes.changes != null && changes.changes.Count > 0 && OptionEnabled)
            {
                Trace.TraceInformation("Calculate new members that cannot be parsed after AD session closed - START");

                foreach (ADChangeElem elem in changes.changes)
                {
                    // Only elements whose object type is "group", compared ignoring case, are
                    // traced, and within them only details whose full property name is "member",
                    // also ignoring case.
                    if (string.Compare(elem.strObjectType, TypeManager.Group, true) != 0)
                        continue;

                    foreach (ADChangeDetails details in elem.arrDetails)
                    {
                        if (string.Compare(details.strPropName_Full, "member", true) == 0)
                            Trace.TraceInformation("member issue: path={0}, old={1}, new={2}",
                                          elem.strObjectPath, details.strOldValOrigin, details.strNewValOrigin);
                    }
                }

                Trace.TraceInformation("Calculate new members that cannot be parsed after AD session closed - END");
            }
        }
        
        public static void TraceMemberBeforeParsing(ADChangeElem adce, ADChangeDetails adcd)
        {
            if (OptionEnabled)
                Trace.TraceInformation("BEFORE parsing member: groupPath={0}, groupName={1}, " +
                                        "oldVal={2}, oldValOrigin={3}, newVal={4}, newValOrigin={5}", 
                                        Format(adce, adcd));
        }

        public static void TraceMemberAfterParsing(ADChangeElem adce, ADChangeDetails adcd)
        {
            if (OptionEnabled)
                Trace.TraceInformation("AFTER parsing member: groupPath={0}, groupName={1}, " +
                                       "oldVal={2}, oldValOrigin={3}, newVal={4}, newValOrigin={5}",
                                        Format(adce, adcd));
        }

        private static object[] Format(ADChangeElem a, ADChangeDetails b)
        {
            // The six values fill the six placeholders of both the BEFORE and AFTER formats in
            // this order.
            object[] result = { a.strObjectPath, b.strOldValOrigin, b.strOldVal_Full, b.strNewValOrigin, b.strOldVal, b.strNewVal };
            return result;
        }


        /// <summary>
        /// Re-read on every access through RegistryMethods.CheckRegistryKey, using a fixed key path
        /// under Software\Wow6432Node and the value name "LogMemberChanges"; nothing is cached.
        /// </summary>
        public static bool OptionEnabled
        {
            get
            {
                return RegistryMethods.CheckRegistryKey(
                    string.Empty, string.Empty, @"Software\Wow6432Node\Ellavan Auditor\ADA\User Activity Analyzer", "LogMemberChanges");
            }
        }
    }
}
