/*
 * Reads the user and path omit lists from the configuration server tree and caches them behind a
 * shared instance. Each list is a named child of the audited system node found through the stored
 * container and audit system Guids. Its include and exclude parts are read only when the matching
 * Boolean attribute on that node is set. Each part yields one item per child node, and each list
 * is built on its first request and reused afterwards.
 */
using System;
using System.Collections.Generic;
using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers;
using System.Linq;

namespace Ellavan.AuditCoreHelpers.OmitLists
{

    public partial class UiOmitListManager : IUiOmitListManager
    {
        private readonly IConfigServer _configServer;
        private readonly Guid _containerGuid;
        private readonly Guid _auditSystemGuid;
        /// <summary>
        /// Keyed by the omit list node name. A null result is cached as well, so a missing list
        /// node is not looked up again.
        /// </summary>
        private readonly Dictionary<string, IUiOmitList> _omitListCache = new Dictionary<string, IUiOmitList>();
        /// <summary>
        /// Stays null until Initialize runs. Each later Initialize call replaces it and drops the
        /// earlier cache.
        /// </summary>
        private static IUiOmitListManager _instance;

        // Private constructor
        private UiOmitListManager(IConfigServer configServer, Guid containerGuid, Guid auditSystemGuid)
        {
            if (configServer == null) throw new ArgumentNullException(nameof(configServer));
            _configServer = configServer;
            _containerGuid = containerGuid;
            _auditSystemGuid = auditSystemGuid;
        }

        // Singleton instance
        public static IUiOmitListManager Instance => _instance;

        public static void Initialize(Guid containerGuid, Guid auditSystemGuid)
        {
            _instance = new UiOmitListManager(containerGuid, auditSystemGuid);
        }

        public IUiOmitList GetUserOmitList()
        {
            // For example, the first call builds the list from node OmitListUser using attribute
            // ObjectValueUser. Later calls skip the tree and return the same object.
            if (!_omitListCache.ContainsKey("OmitListUser"))
            {
                _omitListCache["OmitListUser"] = CreateOmitList("OmitListUser", "ObjectValueUser");
            }
            return _omitListCache["OmitListUser"];
        }

        public IUiOmitList GetPathOmitList()
        {
            if (!_omitListCache.ContainsKey("OmitListPath"))
            {
                _omitListCache["OmitListPath"] = CreateOmitList("OmitListPath", "ObjectValuePath");
            }
            return _omitListCache["OmitListPath"];
        }

        private bool HasIncludeObjectsListEnabled(IACNode omitListNode)
        {
            return omitListNode.GetAttributeBool(IACAttributeNames.ValueIncludeObjectsOnly);
        }

        private bool HasExcludeObjectsListEnabled(IACNode omitListNode)
        {
            return omitListNode.GetAttributeBool(IACAttributeNames.ValueExcludeObjectsOnly);
        }

        private IACNode GetOmitListRoot(string omitList)
        {
            var auditedSystemNode = ConfigServerHelpers.EllavanAuditorNodesProvider.GetAuditedSystemNode(_configServer, this._containerGuid, this._auditSystemGuid);
            return GetChildNode(auditedSystemNode, omitList);
        }

        private List<IUiOmitItem> GetIncludeObjects(IACNode omitListNode, string omitList)
        {
            if (!HasIncludeObjectsListEnabled(omitListNode))
                return new List<IUiOmitItem>();
            return GetOmitListItems(omitListNode, "IncludeObjects", omitList);
        }

        private List<IUiOmitItem> GetExcludeObjects(IACNode omitListNode, string omitList)
        {
            if (!HasExcludeObjectsListEnabled(omitListNode))
                return new List<IUiOmitItem>();
            return GetOmitListItems(omitListNode, "ExcludeObjects", omitList);
        }

        private List<IUiOmitItem> GetOmitListItems(IACNode omitListNode, string omitList, string omitListValueType)
        {
            var uiOmitListNode = GetChildNode(omitListNode, omitList);
            if (uiOmitListNode == null)
                return new List<IUiOmitItem>();

            // Each child of the IncludeObjects or ExcludeObjects node yields one item. Its value
            // is that child's attribute named by omitListValueType, in the order
            // ChildrenDict.Values enumerates.
            return uiOmitListNode.ChildrenDict.Values.Select(childNode => new UiOmitItem(childNode.GetAttributeString(omitListValueType))).Cast<IUiOmitItem>().ToList();
        }

        private IUiOmitList CreateOmitList(string omitListType, string omitListValueType)
        {
            IACNode omitListNode = GetOmitListRoot(omitListType);
            if (omitListNode == null) return null;

            List<IUiOmitItem> includeItems = GetIncludeObjects(omitListNode, omitListValueType);
            // The UiOmitList constructor takes the exclude items first and the include items
            // second.
            return new UiOmitList(GetExcludeObjects(omitListNode, omitListValueType), includeItems);
        }

        private IACNode GetChildNode(IACNode node, string childNodeName)
        {
            // Returns null instead of throwing when the named child is absent; callers treat that
            // as an empty or missing list.
            IDictionary<string, IACNode> childrenDict = node.ChildrenDict;
            if (!childrenDict.ContainsKey(childNodeName))
                return null;
            return childrenDict[childNodeName];
        }
    }
}
