/*
 * Reads a saved group policy HTML report with HtmlAgilityPack and turns it into an object tree.
 * GetSettingNode picks the page whose settings table has a header span. GetGroupPolicySummary
 * reads that table's rows as key/value attributes, while GetGroupPolicyStructure flattens the
 * table and walks the page recursively. ParseChildNode adds a section per category title,
 * ParseContentNode turns div titles into containers, and ParseTableNodes fills them with header
 * tables and rows of values. GroupPolicyResult separately holds a policy name, id, generation
 * result and error text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using HtmlAgilityPack;
using Ellavan.ADA.Common;

namespace Ellavan.ADA.GroupPolicy
{
    /// <summary>
    /// This object is a mutual object betwwen GPResult and Group Policy Report parser classes
    /// </summary>
    public class GroupPolicyResult
    {
        /// <summary>
        /// The strings start empty rather than null.
        /// </summary>
        private GroupPolicyGenerationResult result;
        private string name = string.Empty;
        private string id = string.Empty;
        private string error = string.Empty;

        /// <summary>
        /// Gets or sets Policy Name
        /// </summary>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// Gets or sets Policy Id
        /// </summary>
        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        /// <summary>
        /// Gets or sets Generation Result
        /// </summary>
        public GroupPolicyGenerationResult Result
        {
            get { return result; }
            set { result = value; }
        }

        /// <summary>
        /// Gets or sets Error Details
        /// </summary>
        public string Error
        {
            get { return error; }
            set { error = value; }
        }
    }

    /// <summary>
    /// This GPO report parser builder created specific to grouppolicy.html format
    /// </summary>
    internal class GroupPolicyReportParser
    {
        private HtmlDocument GetReportDocument(string filename)
        {
            HtmlDocument htmlDoc = new HtmlDocument();

            // A missing report fails here with FileNotFoundException naming the path, before Load
            // is called.
            if (!File.Exists(filename))
            {
                throw new FileNotFoundException(String.Format("GPO Report in {0} was not found", filename));
            }

            htmlDoc.Load(filename);

            return htmlDoc;
        }

        public GroupPolicyItem GetGroupPolicyStructure( string reportFile )
        {
            HtmlNode firstNode = GetSettingNode(reportFile);

            return ParseNode(firstNode);
        }

        /// <summary>
        /// Returns the first page that has a header span in its settings table, or null when none
        /// does. GetGroupPolicyStructure then dereferences the result without checking.
        /// </summary>
        HtmlNode GetSettingNode( string reportFile )
        {
            foreach (HtmlNode node in GetReportDocument(reportFile).DocumentNode.SelectNodes("//base/page"))
            {
                if (node.SelectSingleNode("div/div/div/div/table/tbody/tr/th/span") != null)
                {
                    return node;
                }
            }
            return null;
        }

        public List<GroupPolicyAttribute> GetGroupPolicySummary( string reportFile )
        {
            List<GroupPolicyAttribute> retVal = new List<GroupPolicyAttribute>();

            HtmlNode node = GetSettingNode(reportFile);
            if (node == null)
            {
                return retVal;
            }

            // The first row is skipped as the header. Every later row is read as a key cell and a
            // value cell, so each needs at least two td cells or ToSummaryAttribute throws.
            HtmlNodeCollection rows = node.SelectSingleNode("div/div/div/div/table").SelectNodes("tbody/tr[position()>1]");
            if (rows == null)
            {
                return retVal;
            }

            foreach (HtmlNode attribute in rows)
            {
                retVal.Add(ToSummaryAttribute(attribute));
            }

            return retVal;
        }

        private GroupPolicyAttribute ToSummaryAttribute(HtmlNode tr)
        {
            var tds = tr.SelectNodes("td");

            GroupPolicyAttribute attribute = new GroupPolicyAttribute();
            attribute.Key = HtmlNodeExtensions.InnerText(tds[0]);
            attribute.Value = HtmlNodeExtensions.InnerText(tds[1]);
            return attribute;
        }

        private GroupPolicyItem ParseNode( HtmlNode src )
        {
            GroupPolicySection dstDetails = new GroupPolicySection();
            // The section name is the bold text in the first cell of the page's top table.
            dstDetails.Name = HtmlNodeExtensions.InnerText(src.SelectSingleNode("div/div/div/div/table/tbody/tr/td/b"));
            HtmlNode details = src.SelectSingleNode("div/div/div/div/table");

            // Replace details with its children.
            HtmlNode replaceNode = details;
            // Each child is inserted after the previous one so document order is kept, and then
            // the table is removed. The relative paths used later by ParseChildNode depend on
            // those children now sitting directly under the page.
            foreach (HtmlNode child in details.ChildNodes)
            {
                src.InsertAfter(child, replaceNode);
                replaceNode = child;
            }
            src.RemoveChild(details);

            ParseChildNode(src, dstDetails);
            return dstDetails;
        }


        private void ParseChildNode(HtmlNode src, GroupPolicySection dstDetails)
        {
            if (src != null)
            {
                // Each title row of class gponodetitle becomes one child section named after its
                // text.
                var tableNodes = src.SelectNodes("div/div/div/table/tr[@class='gponodetitle']");
                if (tableNodes != null)
                {
                    foreach (HtmlNode node in tableNodes)
                    {
                        GroupPolicySection childNode = ParseCategory(node);
                        if (childNode != null)
                        {
                            dstDetails.Children.Add(childNode);
                        }
                    }

                    // The i-th span is parsed into the i-th child section, so spans and title rows
                    // must come in the same order and the spans must not outnumber the sections.
                    var tdnodes = src.SelectNodes("th/div/span");
                    if (tdnodes != null)
                    {
                        if (dstDetails.Children.Count > 0)
                        {
                            int i = 0;
                            foreach (var tdNode in tdnodes)
                            {
                                ParseChildNode(tdNode, dstDetails.Children[i] as GroupPolicySection);
                                i++;
                            }
                        }
                    }
                }

                // This runs whether or not category rows were found, so content sitting directly
                // under the node is collected as well.
                ParseTableInfo(src, dstDetails);
            }
        }



        private void ParseTableInfo(HtmlNode src, GroupPolicySection dstDetails)
        {
            HtmlNodeCollection tableDivNodes = src.SelectNodes("div");

            if (tableDivNodes != null)
            {
                foreach (HtmlNode divNode in tableDivNodes)
                {
                    ParseContentNode(divNode, dstDetails);
                }
            }
        }

        private void ParseContentNode(HtmlNode src, GroupPolicyItem dstDetails)
        {
            GroupPolicyContainer containerNode = null;
            // Children are handled in document order: each div starts a new container, and the
            // tables after it fill that latest container.
            HtmlNodeCollection contentNodes = src.SelectNodes("div|table");

            if (contentNodes != null)
            {
                foreach (HtmlNode divNode in contentNodes)
                {
                    if (divNode.Name == "div")
                    {
                        containerNode = new GroupPolicyContainer();
                        // If the parent's text spans several lines, the div's own text names the
                        // container; otherwise the parent's whole single-line text does.
                        containerNode.Name = HtmlNodeExtensions.InnerText(divNode.ParentNode).Contains(Environment.NewLine) ? HtmlNodeExtensions.InnerText(divNode) : HtmlNodeExtensions.InnerText(divNode.ParentNode);
                        dstDetails.Children.Add(containerNode);
                    }

                    else if (divNode.Name == "table")
                    {
                        // A table that wraps a div is read through that div; otherwise the table
                        // itself is used.
                        HtmlNode htmlTableNode = divNode.SelectSingleNode("div") != null ? divNode.SelectSingleNode("div") : divNode;

                        if (containerNode != null)
                        {
                            ParseTableNodes(htmlTableNode, containerNode);
                        }

                        else
                        {
                            // Tables that come before any div go into a new container, which is
                            // added only if it received children.
                            GroupPolicyContainer newContainerNode = new GroupPolicyContainer();
                            ParseTableNodes(htmlTableNode, newContainerNode);
                            if (newContainerNode.Children.Count > 0)
                            {
                                dstDetails.Children.Add(newContainerNode);
                            }
                        }
                    }
                }
            }
            else
            {
                GroupPolicySetting setting = GetTableValues(src, "div");
                if (setting != null && setting.Values.Count > 0)
                {
                    GroupPolicyTableInfo table = new GroupPolicyTableInfo(new GroupPolicyContainer(dstDetails));
                    table.Children.Add(setting);
                }
            }
        }

        private void ParseTableNodes(HtmlNode htmlTableNode, GroupPolicyContainer containerNode)
        {
            HtmlNodeCollection tableNodes = htmlTableNode.SelectNodes("table");

            if (tableNodes != null)
            {
                foreach (HtmlNode tableNode in tableNodes)
                {
                    // Each non-empty set of header cells starts a new table, and the rows that
                    // follow attach to it as the last child.
                    List<string> headers = GetListOfHeaders(tableNode, "tbody/tr[@class='gponodetitle']/td");

                    if (headers != null)
                    {
                        if (headers.Count > 0)
                        {
                            var _table = new GroupPolicyTableInfo();
                            _table.Headers.AddRange(headers);
                            containerNode.Children.Add(_table);
                        }
                    }

                    // './/tbody' matches a tbody anywhere below, so nested content goes into the
                    // last setting of the last table. Either one is created when missing, and
                    // ParseContentNode recurses into the first child.
                    if (GetSingleSettingValueNode(tableNode, "tbody") != null)
                    {
                        var _table = default(GroupPolicyTableInfo);

                        if (containerNode.Children.Count == 0)
                        {
                            _table = new GroupPolicyTableInfo();
                            containerNode.Children.Add(_table);
                        }

                        else
                        {
                            _table = containerNode.Children[containerNode.Children.Count - 1] as GroupPolicyTableInfo;
                        }

                        var tbody = default(GroupPolicySetting);
                        if (_table.Children.Count == 0)
                        {
                            tbody = new GroupPolicySetting();
                            _table.Children.Add(tbody);
                        }

                        else
                        {
                            tbody = _table.Children[_table.Children.Count - 1] as GroupPolicySetting;
                        }

                        ParseContentNode(tableNode.FirstChild, tbody);
                    }

                    else
                    {
                        GroupPolicySetting _tbody = GetTableValues(tableNode, "tbody/tr/td");
                        if (_tbody != null)
                        {
                            // Rows join the last table only when at least one cell has text, and a
                            // table is created if the container has none.
                            if (_tbody.Values.Exists(x => !string.IsNullOrEmpty(x)))
                            {
                                if (containerNode.Children.Count == 0)
                                {
                                    containerNode.Children.Add(new GroupPolicyTableInfo());
                                }

                                containerNode.Children[containerNode.Children.Count - 1].Children.Add(_tbody);
                            }
                        }
                    }
                }
            }
        }

        HtmlNode GetSingleSettingValueNode( HtmlNode src, string key )
        {
            // The './/' prefix searches every descendant of src, not only its direct children.
            return src.SelectSingleNode(".//" + key + "");
        }

        GroupPolicySection ParseCategory( HtmlNode src )
        {
            GroupPolicySection result = new GroupPolicySection();
            result.Name = HtmlNodeExtensions.InnerText(src);
            return result;
        }

        List<string> GetListOfHeaders( HtmlNode src, string key )
        {
            // The list is never null: an unmatched path gives an empty list.
            List<string> result = new List<string>();

            HtmlNodeCollection tds = src.SelectNodes(key);
            if (tds != null)
            {
                foreach (var td in tds)
                {
                    // InnerHtml keeps any markup inside the cell, not just its text.
                    result.Add(td.InnerHtml);
                }
            }
            return result;
        }

        GroupPolicySetting GetTableValues( HtmlNode src, string key )
        {
            GroupPolicySetting result = null;
            List<string> values = GetListOfHeaders(src, key);
            bool hasValues = false;

            foreach (string value in values)
            {
                // The loop stops at the first value that is non-empty once newlines are removed.
                // With Windows newlines, ['\r\n', 'Enabled'] stops at 'Enabled', while ['\r\n']
                // leaves hasValues false and the method returns null.
                hasValues = value.Replace(Environment.NewLine, string.Empty).Length > 0;
                if (hasValues)
                    break;
            }


            if (values.Count > 0 && hasValues)
            {
                result = new GroupPolicySetting();
                // All values are copied, blank ones included, so each value keeps its position in
                // the row.
                result.Values.AddRange(values);
            }

            return result;
        }
    }
}
