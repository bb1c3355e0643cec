/*
 * Builds a GPOStruct for one group policy report. The structured part comes from
 * GroupPolicyReportParser through a GroupPolicyStructBuilder. When extended data is asked for, the
 * HTML report is also walked with HtmlAgilityPack and its Preferences containers replace the
 * parser's. FillGPOStruct tracks report headings in static fields to build a "|"-joined path for
 * each "txt" block, and hands the block to FillGPOContainer, which turns th cells into headers and
 * td cells into setting rows using static table flags. GetGPOStruct then tags rows matched by the
 * excluded-settings filter, drops some rows and empty containers, and folds together containers
 * that share path and headers. All parse state is static, so it carries over from one call and one
 * report to the next.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

using Ellavan.ADA.Common;
using Ellavan.Auditing.ActiveDirectory.GroupPolicy;
using Ellavan.GroupPolicyReporting;
using Ellavan.Utilities;
using HtmlAgilityPack;
using Ellavan.ADA.DirSyncMatcher;
using Ellavan.ADA.GroupPolicy.Workflow;

namespace Ellavan.ADA.GroupPolicy.ObjectParsing
{
    /// <summary>
    /// Has only static members; the heading path and table flags live in static fields shared by
    /// every call.
    /// </summary>
    class ParseGPO
    {
        #region Static properties

        /// <summary>
        /// Set while FillGPOContainer is inside a table whose id starts with InfoTable; static so
        /// that the recursive calls for nested nodes see it.
        /// </summary>
        protected static bool bInInfoTable = false;
        /// <summary>
        /// Set when a ChildsSubTbl_ table is entered; cleared by the first qualifying td that
        /// follows, or when the level that opened the subtable finishes with it.
        /// </summary>
        protected static bool bInSubTable = false;

        #endregion Static properties

        /// <summary>
        /// Loads the HTML report and the parser structure for the same file, optionally swaps in
        /// Preferences containers from the HTML, then post-processes every container. Throws a
        /// plain Exception when the report file does not exist.
        /// </summary>
        public static GPOStruct GetGPOStruct(string sReportFile, string name, bool bExtendedData, string sModuleName)
        {
            HtmlDocument doc = new HtmlDocument();

            if (File.Exists(sReportFile))
            {
                doc.Load(sReportFile);
            }
            else
            {
                throw new Exception();
            }

            HtmlNode root = doc.DocumentNode;

            // The parser result supplies a Name attribute; when it is present it replaces the
            // caller's name, so the HTML pass labels its root row with the report's own name.
            GPOStruct dictStruct = GetGroupPolicylStructFromXMLToGPOStruct(sReportFile);
            name = dictStruct.Attributes.ContainsKey("Name") ? (string) dictStruct.Attributes["Name"] : name;
            if (bExtendedData)
            {
                GPOStruct gPOStructPreferences = new GPOStruct();

                // The HTML walk fills a fresh struct and reads the static heading fields, which
                // only an he0 heading resets completely.
                FillGPOStruct(root, gPOStructPreferences, name);
                // Keeps only containers whose path contains the Preferences part name; the
                // non-inverted call below keeps everything else, so the merge joins the two without
                // overlap.
                gPOStructPreferences = FilterReportResult(gPOStructPreferences, GPOReportPart.Preferences, true);

                dictStruct = FilterReportResult(dictStruct, GPOReportPart.Preferences, false);
                // The merged struct takes its attributes from the HTML struct only, so the Name
                // and summary attributes read by the parser are dropped here.
                dictStruct = MergeGpoStruct(gPOStructPreferences, dictStruct);
                // Decodes HTML entities in every attribute value and converts HTML characters and
                // tags in every path and column, since the HTML pass stored cell inner HTML as
                // text.
                RemovePoliciesPrefixFromPath(dictStruct);
            }

            // Keys are wildcard patterns for container paths; a container left with no settings
            // survives only if its path matches one of them.
            Hashtable readGpOsProperties = new ADObject().LoadProperties(Strings.MustReadPropertyForGPO, sModuleName);

            // Filters come from the excluded-settings file resolved for the calling module; each
            // filter pairs a path pattern with a setting pattern.
            GroupPolicyFilterManager gpfm = new GroupPolicyFilterManager(PropertyNamesProcessor.GetFilePathByExecModule(Strings.FilePathExcludedGPOSettings, sModuleName));
            gpfm.Load();
            bool bAddALLheader = false;
            // Indexed loop because containers are removed inside it; each removal decrements i so
            // the container that moves into the freed slot is not skipped.
            for (int i = 0; i < dictStruct.Elements.Count; i++)
            {
                bAddALLheader = false;
                // Filter tagging runs only for non-extended reports.
                if (!bExtendedData)
                {
#pragma warning disable ConvertClosureToMethodGroup
                    // For every filter whose path pattern matches this container, each setting
                    // whose first column matches the filter's setting pattern gets an extra ID_n
                    // column, n being its 1-based position; for example, the third setting gets
                    // ID_3.
                    foreach (GroupPolicySearchFilter filter in gpfm.FilterCollection.Where(x => AD_Utils.IsInWildcards(dictStruct.Elements[i].Path, x.Path)))
#pragma warning restore ConvertClosureToMethodGroup

                    {
                        for (int settingIndex = 0; settingIndex < dictStruct.Elements[i].Settings.Count; settingIndex++)
                        {
                            if (AD_Utils.IsInWildcards(dictStruct.Elements[i].Settings[settingIndex].Columns[0], filter.Setting))
                            {
                                dictStruct.Elements[i].Settings[settingIndex].Columns.Add($"ID_{settingIndex + 1}");
                                dictStruct.Elements[i].Settings[settingIndex].HasOrder = true;
                                bAddALLheader |= dictStruct.Elements[i].Settings[settingIndex].HasOrder;
                            }
                        }
                    }
                    // One COL_R header is added per container when at least one row was tagged;
                    // untagged rows keep their original column count.
                    if (bAddALLheader)
                    {
                        dictStruct.Elements[i].Headers.Add("COL_R");
                    }
                }

                // Removes rows shorter than the header list under Item level targeting paths, and
                // anywhere removes rows made of the single column Filters; c-- keeps the index on
                // the row that moved into the removed slot.
                for (int c = 0; c < dictStruct.Elements[i].Settings.Count; c++)
                {
                    if (dictStruct.Elements[i].Settings[c].Columns.Count < dictStruct.Elements[i].Headers.Count && dictStruct.Elements[i].Path.Contains("Item level targeting"))
                    {
                        dictStruct.Elements[i].Settings.RemoveAt(c);
                        c--;
                    }
                    else if (dictStruct.Elements[i].Settings[c].Columns.Count == 1 && String.Compare(dictStruct.Elements[i].Settings[c].Columns[0], "Filters") == 0)
                    {
                        dictStruct.Elements[i].Settings.RemoveAt(c);
                        c--;
                    }
                }

                // Swaps the Feature and COL_R headers and columns; nothing changes unless both
                // headers exist, which needs the tagging step above to have added COL_R.
                SwapColumns(dictStruct.Elements[i], "Feature", "COL_R");

                // A container without settings is kept only if its path matches a must-read
                // pattern. When several containers share that path, the one met first is removed
                // while another with the same path remains, so exactly one of them survives.
                if (dictStruct.Elements[i].Settings.Count == 0)
                {
                    bool bSettingPathExist = false;
                    foreach (DictionaryEntry deReadGpo in readGpOsProperties)
                    {
                        if (!AD_Utils.IsInWildcards(dictStruct.Elements[i].Path, deReadGpo.Key.ToString()))
                        {
                            continue;
                        }
                        bSettingPathExist = true;
                        if (dictStruct.Elements.FindAll(x => x.Path == dictStruct.Elements[i].Path).Count > 1)
                            {
                                dictStruct.Elements.RemoveAt(i--);
                                break;
                            }
                    }
                    if (!bSettingPathExist)
                    {
                        dictStruct.Elements.RemoveAt(i--);
                    }
                }
            }

            // Walking backwards keeps the indexes still to visit valid after e is removed; when
            // the lookup returns a container for e, e's settings are appended to it and e leaves
            // the list.
            for (int c = dictStruct.Elements.Count - 1; c >= 0; c--)
            {
                GPOContainer e = dictStruct.Elements[c];
                GPOContainer existingElement = dictStruct.GetElementByPathAndHeaders(e, true);

                if (existingElement != null)
                {
                    existingElement.Settings.AddRange(e.Settings);
                    dictStruct.Elements.Remove(e);
                }
            }

            return dictStruct;
        }

        /// <summary>
        /// Rebuilds the attribute table with HTML entities decoded in each value's string form,
        /// then converts HTML characters and tags in each container path and in each setting's
        /// column list.
        /// </summary>
        private static void RemovePoliciesPrefixFromPath(GPOStruct gpoStruct)
        {
            Hashtable newAttributes = new Hashtable();
            foreach (object o in gpoStruct.Attributes.Keys)
            {
                newAttributes.Add(o, HtmlEntity.DeEntitize(gpoStruct.Attributes[o].ToString()));
            }
            gpoStruct.Attributes = newAttributes;

            foreach (GPOContainer container in gpoStruct.Elements)
            {
                container.Path = HtmlConverter.ConvertHtmlCharsAndTags(container.Path);
                foreach (GPOSetting setting in container.Settings)
                {
                    setting.Columns = HtmlConverter.ConvertHtmlCharsAndTags(setting.Columns);
                }
            }
        }

        /// <summary>
        /// Returns a new struct with a shallow clone of the attribute table and its own element
        /// list holding the same container objects, so removals here leave the input list intact
        /// while edits to a container are shared.
        /// </summary>
        private static GPOStruct FilterReportResult(GPOStruct formattedStruct, GPOReportPart filter, bool bInvertFilter)
        {
            GPOStruct copyStructClone = new GPOStruct();
            copyStructClone.Attributes = (Hashtable)formattedStruct.Attributes.Clone();
            copyStructClone.Elements.AddRange(formattedStruct.Elements);

            // None means no filtering; the copy is returned as it is.
            if (filter == GPOReportPart.None)
            {
                return copyStructClone;
            }

            for (int i = copyStructClone.Elements.Count - 1; i >= 0; i--)
            {
                // A container is dropped when (path contains the part name) XOR bInvertFilter.
                // With Preferences and false, a path containing Preferences is dropped; with true,
                // a path lacking it is dropped. For Policies, paths starting with User
                // Configuration. are dropped as well.
                if ((copyStructClone.Elements[i].Path.Contains(filter.ToString())) ^ bInvertFilter ||
                    (filter == GPOReportPart.Policies && copyStructClone.Elements[i].Path.StartsWith("User Configuration.")))
                {
                    copyStructClone.Elements.RemoveAt(i);
                }
            }
            return copyStructClone;
        }

        /// <summary>
        /// Concatenates the container lists, the first argument's containers first, and clones
        /// attributes from the first argument only.
        /// </summary>
        private static GPOStruct MergeGpoStruct(GPOStruct gPoStruct, GPOStruct dictStruct)
        {
            GPOStruct mergedStruct = new GPOStruct { Attributes = (Hashtable)gPoStruct.Attributes.Clone() };
            mergedStruct.Elements.AddRange(gPoStruct.Elements);
            mergedStruct.Elements.AddRange(dictStruct.Elements);
            return mergedStruct;
        }

        /// <summary>
        /// Swaps two headers by name, using the first occurrence of each, and the matching columns
        /// in every row. Returns false and changes nothing if either header is missing. Example:
        /// headers [Feature, Value, COL_R] become [COL_R, Value, Feature], and row [a, b, ID_1]
        /// becomes [ID_1, b, a].
        /// </summary>
        public static bool SwapColumns(GPOContainer data, string column1, string column2)
        {
            int index1 = data.Headers.IndexOf(column1);
            int index2 = data.Headers.IndexOf(column2);

            if (index1 == -1 || index2 == -1)
            {
                return false;
            }
            string sHeader = data.Headers[index1];

            data.Headers[index1] = data.Headers[index2];

            data.Headers[index2] = sHeader;

            foreach (GPOSetting setting in data.Settings)
            {
                // Rows too short to hold both indexes are left untouched.
                if (setting.Columns.Count > index1 && setting.Columns.Count > index2)
                {
                    string sTemp = setting.Columns[index1];
                    setting.Columns[index1] = setting.Columns[index2];
                    setting.Columns[index2] = sTemp;
                }
            }
            return true;
        }

        /// <summary>
        /// Creates a structure with all infromation about current GPO
        /// </summary>
        /// <param name="node">Current HTML element</param>
        /// <param name="data">Information about processed GPO (output collection)</param>
        /// <param name="sTableName">Current container or path. Should be '' as default</param>
        /// 
        public static void FillGPOContainer(HtmlNode node, GPOStruct data, string sTableName, string SettingPath, ref bool bAdded)
        {
            // Walks node's children recursively. A th becomes a header of the last container; once
            // that container has a row, a th starts a new container with the same path. The td
            // cells under one node form a single row. Each ChildsSubTbl_ table prefixes later
            // rows' first column with SettingPath and, once closed, appends a fresh container at
            // sTableName. bAdded tells the caller that a nested value row was folded into a path.
            // Needs data.Elements to hold at least one container.
            GPOSetting settingCurrent = null;
            // Marks that this level opened the InfoTable, so this level clears the static flag
            // after recursing into it.
            bool bCreateNewElement = false;
            bool bSubTableOpened = false;
            HtmlNode child;
            GPOContainer lastElement = null;

            foreach (HtmlNode childNode in node.ChildNodes)
            {
                child = childNode;

                if (child.Name == "table")
                {
                    if (child.Attributes["id"] != null && child.Attributes["id"].Value.ToString().StartsWith("InfoTable"))
                    {
                        bInInfoTable = true;
                        bCreateNewElement = true;
                    }
                }

                // The last row of the last container names the parent item, and its first column
                // is appended to SettingPath with a trailing "|" unless it equals the path's last
                // segment. For example, "A|" with row "A" stays "A|", while row "B" gives "A|B|".
                if (child.Name == "table" && child.Attributes["id"] != null && child.Attributes["id"].Value.ToString().StartsWith("ChildsSubTbl_"))
                {
                    bInSubTable = true;
                    bSubTableOpened = true;
                    GPOContainer parentContainer = data.Elements[data.Elements.Count - 1];
                    if (parentContainer.Settings.Count > 0)
                    {
                        GPOSetting setting = parentContainer.Settings[parentContainer.Settings.Count - 1];
                        if (setting.Columns.Count > 0)
                        {
                            bool bIsUnique = true;
                            if (!String.IsNullOrEmpty(SettingPath))
                            {
                                // SettingPath always ends in "|", so the separator is cut before
                                // taking the last segment; with no inner "|", LastIndexOf gives -1
                                // and the whole string is compared.
                                string sSubstring = SettingPath.Substring(0, SettingPath.Length - 1);
                                if (String.Compare(sSubstring.Substring(sSubstring.LastIndexOf("|") + 1), setting.Columns[0]) == 0)
                                {
                                    bIsUnique = false;
                                }
                            }

                            if (bIsUnique)
                            {
                                SettingPath += setting.Columns[0] + "|";
                            }

                        }
                    }
                }

                if (child.Name == "th")
                {
                    GPOContainer lastSettingElement = data.Elements[data.Elements.Count - 1];
                    // bNoMoreHeaders is set once the container receives its first row.
                    if (!lastSettingElement.bNoMoreHeaders)
                    {
                        lastSettingElement.Headers.Add(HtmlNodeExtensions.InnerText(child));
                    }
                    else
                    {
                        GPOContainer gpContainer = new GPOContainer { Path = lastSettingElement.Path };
                        gpContainer.Headers.Add(HtmlNodeExtensions.InnerText(child));
                        data.Elements.Add(gpContainer);
                    }
                }

                if (child.Name == "td")
                {
                    // Runs only for the first td inside an InfoTable after a subtable opened. If
                    // the last container's last row has a single column and the path contains
                    // ReportValueNiche, that row is moved into the path as "|value", SettingPath
                    // is cleared and bAdded is raised. The row is cleared and the subtable flag
                    // reset only when the container has rows.
                    if (bInInfoTable && bInSubTable)
                    {
                        lastElement = data.Elements[data.Elements.Count - 1];
                        if (lastElement.Settings.Count > 0)
                        {
                            GPOSetting lastChildSetting = lastElement.Settings[lastElement.Settings.Count - 1];
                            if (lastChildSetting.Columns.Count == 1 && !string.IsNullOrEmpty(lastElement.Path) && lastElement.Path.Contains(Strings.ReportValueNiche))
                            {
                                lastElement.Settings.RemoveAt(lastElement.Settings.Count - 1);
                                lastElement.Path = $"{lastElement.Path}|{lastChildSetting.Columns[0]}";

                                SettingPath = string.Empty;
                                bAdded = true;
                            }

                            settingCurrent = null;
                            bInSubTable = false;
                        }
                    }
                    // Strips report decorations from the cell HTML; settingValue keeps the text
                    // before ReportValueCollapsible is removed, so a collapsible marker stays in
                    // the stored value.
                    string key = child.InnerHtml;
                    key = key.Replace(Strings.ReportValueBrowser_IE, string.Empty);
                    key = key.Replace(Strings.ReportValueBrowser_Firefox, string.Empty);
                    key = Regex.Replace(key, Strings.ReportValueArrows2, string.Empty);
                    key = key.Replace(Strings.ReportValueUnsupportedOptions, string.Empty);
                    key = Regex.Replace(key, Strings.ReportValueBold, string.Empty);
                    key = key.Replace(Strings.ReportValueNewItem, string.Empty);
                    string settingValue = key;
                    key = key.Replace(Strings.ReportValueCollapsible, string.Empty);
                    // The cell counts as a value only if no markup remains after stripping, i.e.
                    // the cleaned HTML equals its inner text; cells with other markup are handled
                    // by the recursive call on their children.
                    if (child.InnerText == key)
                    {
                        // One GPOSetting per call level collects the td children of this node, so
                        // the cells of one row land in one setting.
                        if (settingCurrent == null)
                        {
                            settingCurrent = new GPOSetting();
                            GPOContainer container = data.Elements[data.Elements.Count - 1];
                            container.Settings.Add(settingCurrent);
                            container.bNoMoreHeaders = true;
                        }

                        // Only the first column carries the SettingPath prefix; for example,
                        // "A|B|" and value "x" give "A|B|x".
                        if (settingCurrent.Columns.Count == 0)
                        {
                            settingCurrent.Columns.Add(SettingPath + settingValue);
                        }
                        else
                        {
                            settingCurrent.Columns.Add(settingValue);
                        }

                    }
                }

                bool bOperationResult = false;
                // Recurses into every child, including th and td, passing the current SettingPath
                // by value.
                FillGPOContainer(child, data, sTableName, SettingPath, ref bOperationResult);

                // A fold deeper down resets this level's SettingPath and is reported further up.
                if (bOperationResult)
                {
                    SettingPath = string.Empty;
                    bAdded = bOperationResult;
                }

                if (bCreateNewElement)
                {
                    bInInfoTable = false;
                    bCreateNewElement = false;
                }

                // After the subtable's subtree is done, a new empty container at sTableName
                // receives the rows that follow, keeping them apart from the subtable's.
                if (bSubTableOpened)
                {
                    bInSubTable = false;
                    bSubTableOpened = false;
                    var container = new GPOContainer { Path = sTableName };
                    data.Elements.Add(container);
                }
            }
        }

        /// <summary>
        /// Current heading text per report heading level. FillGPOStruct sets one level and clears
        /// the deeper ones, and CombineCP joins the non-empty ones into a container path.
        /// </summary>
        protected static string m_cp_he0 = String.Empty;
        protected static string m_cp_he1h = String.Empty;
        protected static string m_cp_he1 = String.Empty;
        protected static string m_cp_he2 = String.Empty;
        protected static string m_cp_he3 = String.Empty;
        protected static string m_cp_he4 = String.Empty;

        /// <summary>
        /// Joins the non-empty levels in level order with "|". For example, he0 "A", he1 "B" and
        /// the rest empty give "A|B"; all empty gives an empty string.
        /// </summary>
        public static string CombineCP()
        {
            string cp = String.Empty;
            if (!String.IsNullOrEmpty(m_cp_he0)) cp += m_cp_he0 + "|";
            if (!String.IsNullOrEmpty(m_cp_he1h)) cp += m_cp_he1h + "|";
            if (!String.IsNullOrEmpty(m_cp_he1)) cp += m_cp_he1 + "|";
            if (!String.IsNullOrEmpty(m_cp_he2)) cp += m_cp_he2 + "|";
            if (!String.IsNullOrEmpty(m_cp_he3)) cp += m_cp_he3 + "|";
            if (!String.IsNullOrEmpty(m_cp_he4)) cp += m_cp_he4 + "|";
            if (cp.EndsWith("|")) cp = cp.Substring(0, cp.Length - 1);
            return cp;
        }

        #region GroupPolicyParser methods        

        /// <summary>
        /// Parses the report, feeds every item below the root to a GroupPolicyStructBuilder
        /// depth-first, and then adds the root Name and each summary attribute; Hashtable.Add
        /// throws if a summary key repeats Name or another key.
        /// </summary>
        private static GPOStruct GetGroupPolicylStructFromXMLToGPOStruct(string path)
        {

            GroupPolicyReportParser groupPolicyParser = new GroupPolicyReportParser();
            GroupPolicyItem rootNode = groupPolicyParser.GetGroupPolicyStructure(path);

            GroupPolicyStructBuilder builder = new GroupPolicyStructBuilder();
            foreach (GroupPolicyItem child in rootNode.Children)
            {
                SomeMethodThatParseData(builder, child);
            }
            GPOStruct result = builder.Result;
            result.Attributes.Add("Name", rootNode.Name);

            var attributes = groupPolicyParser.GetGroupPolicySummary(path);
            foreach (GroupPolicyAttribute gpoAttribute in attributes)
            {
                result.Attributes.Add(gpoAttribute.Key, gpoAttribute.Value);
            }
            return result;
        }

        /// <summary>
        /// Pre-order traversal: each item is processed before its children, in child order.
        /// </summary>
        private static void SomeMethodThatParseData(GroupPolicyItemsProcessor processor, GroupPolicyItem gpoItem)
        {
            gpoItem.ProcessNode(processor);
            foreach (GroupPolicyItem child in gpoItem.Children)
            {
                SomeMethodThatParseData(processor, child);
            }
        }

        #endregion GroupPolicyParser methods

        #region Debug methods

        /// <summary>
        /// Writes attributes as "key = value", then for each container its path, its headers and
        /// one line per setting, with every value followed by " = "; the writer is disposed in
        /// finally even when a write throws.
        /// </summary>
        private static void CreateDebugOutput(string sFile, GPOStruct gPoStruct)
        {
            var sw = new StreamWriter(sFile);
            try
            {
                sw.WriteLine("Attributes");
                foreach (DictionaryEntry dePair in gPoStruct.Attributes)
                {
                    sw.WriteLine(dePair.Key.ToString() + " = " + dePair.Value.ToString());
                }
                sw.WriteLine(Environment.NewLine + "Path Settings");
                foreach (GPOContainer container in gPoStruct.Elements)
                {
                    sw.WriteLine(Environment.NewLine + container.Path + Environment.NewLine);

                    foreach (string header in container.Headers)
                    {
                        sw.Write(header + " = ");
                    }
                    sw.WriteLine();

                    foreach (GPOSetting setting in container.Settings)
                    {
                        foreach (string col in setting.Columns)
                        {
                            sw.Write(col + " = ");
                        }
                        sw.WriteLine();
                    }
                }
            }
            finally
            {
                sw.Dispose();
            }
        }

        #endregion Debug methods

        /// <summary>
        /// Recursive pre-order walk of the HTML. Elements whose class starts with a heading prefix
        /// update the static path fields, and each element with class "txt" becomes a container
        /// whose rows FillGPOContainer fills.
        /// </summary>
        public static void FillGPOStruct(HtmlNode node, GPOStruct data, string gpoName)
        {
            if (node.Attributes["class"] != null)
            {
                // Because the tests use StartsWith, a class beginning with he1h also passes the
                // he1 test below and sets m_cp_he1 to the same text.
                if (node.Attributes["class"].Value.ToString().StartsWith("he0"))
                {
                    m_cp_he0 = HtmlNodeExtensions.InnerText(node);
                    m_cp_he1h = String.Empty;
                    m_cp_he1 = String.Empty;
                    m_cp_he2 = String.Empty;
                    m_cp_he3 = String.Empty;
                    m_cp_he4 = String.Empty;
                }

                if (node.Attributes["class"].Value.ToString().StartsWith("he1h"))
                {
                    m_cp_he1h = HtmlNodeExtensions.InnerText(node);
                    m_cp_he1 = String.Empty;
                    m_cp_he2 = String.Empty;
                    m_cp_he3 = String.Empty;
                    m_cp_he4 = String.Empty;
                }

                if (node.Attributes["class"].Value.ToString().StartsWith("he1"))
                {
                    m_cp_he1 = HtmlNodeExtensions.InnerText(node);
                    m_cp_he2 = String.Empty;
                    m_cp_he3 = String.Empty;
                    m_cp_he4 = String.Empty;
                }

                if (node.Attributes["class"].Value.ToString().StartsWith("he2"))
                {
                    m_cp_he2 = HtmlNodeExtensions.InnerText(node);
                    m_cp_he3 = String.Empty;
                    m_cp_he4 = String.Empty;
                }

                if (node.Attributes["class"].Value.ToString().StartsWith("he3"))
                {
                    m_cp_he3 = HtmlNodeExtensions.InnerText(node);
                    m_cp_he4 = String.Empty;
                }

                // Level four is set only on exact he5 or he4c classes and clears nothing.
                if ((node.Attributes["class"].Value.ToString() == "he5") ||
                    (node.Attributes["class"].Value.ToString() == "he4c"))
                {
                    m_cp_he4 = HtmlNodeExtensions.InnerText(node);
                }

                if (node.Attributes["class"].Value.ToString() == "txt")
                {
                    var container = new GPOContainer { Path = CombineCP() };
                    data.Elements.Add(container);

                    GPOSetting gpoSetting;
                    bool b = false;
                    FillGPOContainer(node, data, container.Path, String.Empty, ref b);
                    // FillGPOContainer may have appended containers, so the last one in the list
                    // is the one checked.
                    container = data.Elements[data.Elements.Count - 1];
                    if (container.Settings.Count > 0)
                    {
                        // Adding to root "Name" and info about GPO
                        if (data.Elements.Count == 1)
                        {
                            gpoSetting = new GPOSetting();

                            gpoSetting.Columns.Add("Name");
                            gpoSetting.Columns.Add(gpoName);
                            container.Settings.Insert(0, gpoSetting);

                            foreach (GPOSetting setting in container.Settings)
                            {
                                if (setting.Columns.Count >= 2 && setting.Columns[0] != null)
                                {
                                    data.Attributes.Add(setting.Columns[0], setting.Columns[1]);
                                }
                            }
                        }
                    }

                    else
                        // remove empty elements
                        if (!container.Path.Contains(Strings.ReportValueRightsAssignemnt))
                        {
                            // An empty last container is removed unless its path contains
                            // ReportValueRightsAssignemnt.
                            data.Elements.RemoveAt(data.Elements.Count - 1);
                        }
                }
            }

            // Children are walked even under a "txt" element, so nested headings and txt blocks
            // are processed too.
            foreach (HtmlNode child in node.ChildNodes)
            {
                FillGPOStruct(child, data, gpoName);
            }
        }
    }
}
