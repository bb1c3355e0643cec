/*
 * Turns a table's rows into named single-valued properties. Consecutive old/new or before/after
 * rows are paired under the label of the row above them. GetPropsFromTableSettings walks the rows
 * once, GetPropFromGpoSetting builds each property from a row's first two values, and AddEditProp
 * keeps only the first property for each name.
 */
using Ellavan.ADA.AuditDataModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.ADA.GroupPolicy.ObjectParsing
{
    /// <summary>
    /// For Bef/Old, Aft/New cells parse
    /// </summary>
    internal static class GpPropsBuilder
    {
        /// <summary>
        /// Maps each first-row label to the label that the following row must carry for the two
        /// rows to be treated as a pair.
        /// </summary>
        private static readonly Dictionary<string, string> TwoColumsValueToGo = new Dictionary<string, string>
        {
            { GpParserNames.CreateDefault().AuditOld, GpParserNames.CreateDefault().AuditNew },
            { GpParserNames.CreateDefault().AuditBeforeChanges, GpParserNames.CreateDefault().AuditAfterChanges }
        };

        /// <summary>
        /// Build properties for 2nd, 3rd+ columns only
        /// </summary>
        internal static Dictionary<string, ObjectProperty> GetPropsFromTableSettings(List<GroupPolicySetting> settings)
        {
            var dict = new Dictionary<string, ObjectProperty>();
            for (int i = 0; i < settings.Count; i++)
            {
                if (settings[i].Values.Count > 1)
                {
                    // A pair needs a one-value row above, a following row, and that following
                    // row's first value equal to the mapped label; otherwise the row stands alone.
                    if (TwoColumsValueToGo.ContainsKey(settings[i].Values[0]) && i>0 && settings[i-1].Values.Count==1 && i<settings.Count-1 && String.Compare(TwoColumsValueToGo[settings[i].Values[0]], settings[i + 1].Values[0] ) == 0)
                    {
                        // Trailing 0, 1, 2 and colon characters are trimmed, so a row above
                        // reading Setting2: gives the prefix Setting.
                        var beforeAfter = settings[i - 1].Values[0].TrimEnd("012:".ToArray()); // this is Value from 1st column
                        
                        var pr = GetPropFromGpoSetting(settings[i], beforeAfter);
                        dict.AddEditProp(pr);
                        
                        // Moves onto the paired row; the loop increment then steps past it.
                        i += 1;
                        if (settings[i].Values.Count > 1)
                        {
                            pr = GetPropFromGpoSetting(settings[i], beforeAfter);
                            dict.AddEditProp(pr);
                        }
                    }
                    else
                    {
                        // Rows with fewer than two values never reach here and yield no property.
                        var pr = GetPropFromGpoSetting(settings[i]);
                        dict.AddEditProp(pr);
                    }
                }
            }
            return dict;
        }

        private static ObjectProperty GetPropFromGpoSetting(GroupPolicySetting setting)
        {
            return GetPropFromGpoSetting(setting, null);
        }

        private static ObjectProperty GetPropFromGpoSetting(GroupPolicySetting setting, string addInfo)
        {
            var prop = new ObjectProperty() { MultiValue = false };
            // The name is the first value, prefixed with addInfo and :: when addInfo is given; the
            // second value becomes the property's only value.
            prop.Name = string.IsNullOrEmpty(addInfo) ? setting.Values[0] : addInfo + "::" + setting.Values[0];
            prop.Values.Add(setting.Values[1]);
            return prop;
        }

        /// <summary>
        /// method workaround as there could be changes, security isssues, unique names etc.
        /// </summary>
        private static void AddEditProp(this IDictionary<string, ObjectProperty> dict, ObjectProperty prop)
        {
            // A later property with the same name is dropped, so the first one is kept.
            if (!dict.ContainsKey(prop.Name))
                dict.Add(prop.Name, prop);
        }
    }
}
