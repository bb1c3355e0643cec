/*
 * Converts a GroupPolicyTableInfo into GpObject entries in a shared dictionary keyed by item.
 * Parse picks a handler by column count. Two-column tables append leaf values to a matched object,
 * three-column tables add built properties to a matched object, and any other count makes one
 * object per row. Entries that are already present are not added again, so an object matched
 * across several tables is registered only once.
 */
using Ellavan.ADA.AuditDataModel;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Ellavan.ADA.GroupPolicy.ObjectParsing
{
    internal static partial class GpObjectTableParser {

        /// <summary>
        /// Header names recognised as the column that holds the object name in per-row parsing.
        /// </summary>
        private static readonly List<string> NameColumnVariants = new List<string> { "Group Name", "Network Name", "File Name" };
        private static readonly List<string> ColumnsToReplacePolicy = new List<string> { "Allow" };
        private const string ColumnsToReplace = ObjectPropertyNamesDictionary.SECURITY_SETTING + "::" + ObjectPropertyNamesDictionary.POLICY;

        /// <summary>
        /// Keys are column counts as strings. The ColumnsToReplace entry is reached only through
        /// the fallback in Parse, for counts other than 2 and 3.
        /// </summary>
        private static readonly Dictionary<string, TableParser> Parser = new Dictionary<string, TableParser> {
            { "2", ParseTwoColumns },
            { "3", delegate(GroupPolicyTableInfo table, Dictionary<GroupPolicyItem, GpObject> gpObjects) {
                GetGpObjectFromTable(table, gpObjects);
            } },
            { ColumnsToReplace, ParseThreeOrMoreColumns }
        };

        private delegate void TableParser(GroupPolicyTableInfo table, Dictionary<GroupPolicyItem, GpObject> gpObjects);

        internal static int NameColumn(GroupPolicyTableInfo gpTable)
        {
            // Gives the index of the first header found in NameColumnVariants. With headers
            // Setting, File Name, Type this gives 1, and no match falls back to column 0.
            var result = gpTable.Headers.FindIndex(NameColumnVariants.Contains);
            return result == -1 ? 0 : result;
        }

        internal static void Parse(GroupPolicyTableInfo gpTable, Dictionary<GroupPolicyItem, GpObject> gpObjects) {
            if (gpTable == null || EmptyTable(gpTable))
                return;

            // ColumnsCount is looked up as text, so 2 and 3 hit their own handlers and every other
            // count, such as 4, uses the row-per-object handler.
            if (Parser.TryGetValue(gpTable.ColumnsCount.ToString(), out TableParser tableParser))
                tableParser(gpTable, gpObjects);
            else
                Parser[ColumnsToReplace](gpTable, gpObjects);
        }

        private static void ParseTwoColumns(GroupPolicyTableInfo gpTable, Dictionary<GroupPolicyItem, GpObject> gpObjects)
        {
            var isAdministrativeTemplate = false;
            // Only header-less tables are checked; if the item path contains any administrative
            // template name, the table is skipped entirely.
            if (gpTable.Headers.Count == 0) {
                foreach (var administrativeTemplate in GpParserNames.CreateDefault().AdministrativeTemplates) {
                    if (!gpTable.GetItemPath().Contains(administrativeTemplate))
                        continue;
                    isAdministrativeTemplate = true;
                    break;
                }
            }
            if (isAdministrativeTemplate)
                return;
            var gpObj = new GpObjectMatcherMultiValue().GetGpObject(gpTable, gpObjects);

            // Leaf values go into the matched object's last property, so the matcher must return
            // an object with at least one property.
            var lastProperty = gpObj.Properties.Last();
            var count = 0;
            var settings = gpTable.GpSettings().ToList();
            foreach (var setting in settings)
            {
                if (setting.Values.Count > 0 && setting.Children.Count == 0)
                    lastProperty.Values.Add(setting.Values[0]);
                else
                    count++;
            }

            // count tallies settings that have no value or have children. The object is registered
            // only if at least one setting was a valued leaf: 3 settings with 2 valued leaves give
            // count 1, which is not 3, so the object is added.
            if (count != settings.Count && !gpObjects.ContainsValue(gpObj))
                gpObjects.Add(gpTable, gpObj);

        }

        private static GpObject GetGpObjectFromTable(GroupPolicyTableInfo gpTable, Dictionary<GroupPolicyItem, GpObject> gpObjects) {
            var path = gpTable.GetItemPath();
            // The specific matcher is tried first, and the general matcher is used only when it
            // returns null.
            var gpObj = new GpObjectMatcherSpecific().GetGpObject(gpTable, gpObjects);

            if (gpObj == null)
                gpObj = new GpObjectMatcher().GetGpObject(gpTable, gpObjects);

            // Properties come back keyed by name with duplicates already dropped, and are appended
            // after any the object already has.
            var propertiesToAdd = GpPropsBuilder.GetPropsFromTableSettings(new List<GroupPolicySetting>(gpTable.GpSettings()));
            
            foreach (var na in propertiesToAdd.Keys)
                gpObj.Properties.Add(propertiesToAdd[na]);

            // Both checks are needed because the table may already be keyed, or the same object
            // may be registered under another table.
            if (!gpObjects.ContainsKey(gpTable) && !gpObjects.ContainsValue(gpObj))
                gpObjects.Add(gpTable, gpObj);

            return gpObj;
        }

        private static void ParseThreeOrMoreColumns(GroupPolicyTableInfo gpTable, Dictionary<GroupPolicyItem, GpObject> gpObjects) {
            // Header-less tables are ignored because property names come from the headers.
            if (gpTable.Headers.Count == 0)
                return;

            var nColumn = NameColumn(gpTable);
            var path = gpTable.GetItemPath();
            foreach (var item in gpTable.GpSettings()) {

                try {
                    var gpObj = new GpObject();
                    // Each row becomes its own object, named by the cell in the name column, with
                    // a path made of the table path plus that name.
                    gpObj.ObjectName = item.Values[nColumn];
                    gpObj.ObjectPath = path + "\\" + gpObj.ObjectName;

                    // Every other cell becomes a single-valued property named by the header at the
                    // same index, so a row with more cells than there are headers throws.
                    for (int i = 0; i < item.Values.Count; i++) {
                        if (i == nColumn) continue;
                        var property = new ObjectProperty();
                        property.MultiValue = false;
                        property.Name = gpTable.Headers[i];
                        property.Values.Add(item.Values[i]);
                        gpObj.Properties.Add(property);
                    }

                    // Keyed by the row, not the table; a duplicate key throws here.
                    gpObjects.Add(item, gpObj);
                }
                catch (System.Exception exc) {
                    // Any failure on a row, such as a missing cell, is logged and that row is
                    // skipped while later rows continue.
                    Trace.TraceError("Error table path: " + gpTable.GetItemPath() + ". Error details: " + exc.ToString());
                }

            }
        }

    }
}
