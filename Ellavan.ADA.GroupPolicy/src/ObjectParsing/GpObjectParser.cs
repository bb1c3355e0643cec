/*
 * Turns a group policy report at a file path into a GpObjectContainer. GroupPolicyReportParser
 * builds a tree of GroupPolicyItem nodes, and GroupPolicyItemContainerParser splits it into
 * details, links, security and other policy sections. Each section is flattened into a GpObject
 * list by walking every table in its subtree through GpObjectTableParser. Every object is then
 * stamped with the policy Guid read from the first details object and prefixed with the root item
 * name, and HTML characters and tags are removed last.
 */
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Ellavan.ADA.GroupPolicy.ObjectParsing
{
    /// <summary>
    ///     Parse GPO'С to GpObjectContainer's
    /// </summary>
    public static class GpObjectParser {
        /// <summary>
        /// Stamped onto every object by CorrectObjectPath, replacing whatever type the table
        /// parsers set.
        /// </summary>
        private static readonly string ObjectType = ObjectTypes.GROUP_POLICY_OBJECT;

        /// <summary>
        /// Property names searched for in the first details object to find the value that is parsed
        /// as the policy Guid.
        /// </summary>
        private static readonly List<string> PropertyNamesToCheck = new List<string>() {
            ObjectProperties.GPO_NAME
        };

        /// <summary>
        /// For safe search via groupPolicyItemName
        /// </summary>
        public static GpObjectContainer ParseToContainerSafe(string gpoPath) {
            // Null or empty paths give an empty container and never reach the report parser.
            if (string.IsNullOrEmpty(gpoPath))
                return new GpObjectContainer();
            return ParseToContainer(gpoPath);
        }

        /// <summary>
        ///     Parse a File System path to a GpObjectContainer
        /// </summary>
        /// <param name="gpoPath">Path to a GPO backup</param>
        /// <returns>GpObjectContainer</returns>
        public static GpObjectContainer ParseToContainer(string gpoPath) {
            var gpObjects = ParseToContainer(new GroupPolicyReportParser().GetGroupPolicyStructure(gpoPath));
            // The cleanup runs on the fully assembled and stamped container.
            new HtmlConverterGpObject().RemoveHtmlCharsAndTags(gpObjects);
            return gpObjects;
        }

        private static GpObjectContainer ParseToContainer(GroupPolicyItem groupPolicyItem) {
            var gpOC = new GpObjectContainer();

            var containerParser = new GroupPolicyItemContainerParser();
            var gpoContainer = containerParser.Parse(groupPolicyItem);

            gpOC.Details.AddRange(ParseToList(gpoContainer.GeneralDetails));
            gpOC.GroupPolicyLinks.AddRange(ParseToList(gpoContainer.GeneralLinks));
            gpOC.Security.AddRange(ParseToList(gpoContainer.GeneralSecurity));
            foreach (var other in gpoContainer.OtherPolicy)
                gpOC.Policy.AddRange(ParseToList(other));

            // The Guid must be read before CorrectObjectPath runs, and reading it needs Details to
            // hold at least one object.
            var versionGuid = GetGpoGuidFromSettingsInfo(gpOC.Details);
            //correct ObjectPath, now they built up from name of gpoPath
            CorrectObjectPath(gpOC.Details, versionGuid, groupPolicyItem.Name);
            CorrectObjectPath(gpOC.GroupPolicyLinks, versionGuid, groupPolicyItem.Name);
            CorrectObjectPath(gpOC.Security, versionGuid, groupPolicyItem.Name);
            CorrectObjectPath(gpOC.Policy, versionGuid, groupPolicyItem.Name);

            return gpOC;
        }

        private static List<GpObject> ParseToList(GroupPolicyItem groupPolicyItem) {
            // Keyed by item, so each table or row maps to one object; only the values are
            // returned, in dictionary enumeration order.
            var gpObjects = new Dictionary<GroupPolicyItem, GpObject>();
            AddGpObject(groupPolicyItem, gpObjects);
            return new List<GpObject>(gpObjects.Values);
        }

        private static void AddGpObject(GroupPolicyItem groupPolicyItem, Dictionary<GroupPolicyItem, GpObject> gpObjects) {
            // Non-table items cast to null, which Parse ignores, but their children are still
            // visited depth-first.
            var gpTable = groupPolicyItem as GroupPolicyTableInfo;
            GpObjectTableParser.Parse(gpTable, gpObjects);
            foreach (var children in groupPolicyItem.Children) AddGpObject(children, gpObjects);
        }

        /// <summary>
        /// Overwrites the policy-level fields and prepends the root name to each path, so a path
        /// Computer\Audit under a root named X becomes X\Computer\Audit. Calling it again on the
        /// same objects would prefix the path a second time.
        /// </summary>
        private static void CorrectObjectPath(IEnumerable<GpObject> collection, Guid guid, string synPath) {
            foreach (var gpObject in collection) {
                gpObject.PolicyGuid = guid;
                gpObject.ObjectGuid = new Guid();
                gpObject.ObjectType = ObjectType;
                gpObject.PolicyVersion = -1;
                gpObject.PolicyName = synPath;
                gpObject.ObjectPath = synPath + "\\" + gpObject.ObjectPath;
            }
        }

        private static Guid GetGpoGuidFromSettingsInfo(IList<GpObject> details) {
            // Takes the first property of the first details object whose name is in
            // PropertyNamesToCheck. Its first value must be a Guid string, or the Guid constructor
            // throws.
            var guid = details[0].Properties.FirstOrDefault(c => PropertyNamesToCheck.Contains(c.Name));
            if (guid == null) {
                Trace.TraceInformation("GPO Guid was NOT found, getting it from properties array");
                // The fallback reads the property at index 6 of the same object, so that index
                // must exist.
                guid = details[0].Properties[6];
            }

            return new Guid(guid.Values[0]);
        }

        #region For debug purpose

        /// <summary>
        /// Flattens the whole tree as one section and skips the section split and HTML cleanup,
        /// then applies the same Guid and path stamping.
        /// </summary>
        public static List<GpObject> ParseToList(string gpoPath) {
            var gpoItem = new GroupPolicyReportParser().GetGroupPolicyStructure(gpoPath);
            var gpoDetails = ParseToList(gpoItem);

            var versionGuid = GetGpoGuidFromSettingsInfo(gpoDetails);
            CorrectObjectPath(gpoDetails, versionGuid, gpoItem.Name);

            return gpoDetails;
        }

        #endregion
    }
}
