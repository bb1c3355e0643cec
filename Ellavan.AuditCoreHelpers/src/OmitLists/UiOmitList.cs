// Part of Ellavan.AuditCoreHelpers, missing from the tree and written from its callers
// (UiOmitListManager, and the omit containers of 011 that read IUiOmitList).
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.AuditCore;

namespace Ellavan.AuditCoreHelpers.OmitLists
{
    public partial class UiOmitListManager
    {
        private UiOmitListManager(Guid containerGuid, Guid auditSystemGuid)
            : this(ConfigServerFactory.GetInstance(), containerGuid, auditSystemGuid)
        {
        }
    }

    /// <summary>
    /// Flags on an omit list node that switch its include and exclude lists on.
    /// </summary>
    internal static class IACAttributeNames
    {
        public const string ValueIncludeObjectsOnly = "IncludeObjectsOnly";
        public const string ValueExcludeObjectsOnly = "ExcludeObjectsOnly";
    }

    internal sealed class UiOmitItem : IUiOmitItem
    {
        public UiOmitItem(string value)
        {
            Value = value;
        }

        public string Value { get; }
    }

    internal sealed class UiOmitList : IUiOmitList
    {
        private readonly List<IUiOmitItem> _excludeObjects;
        private readonly List<IUiOmitItem> _includeObjects;

        public UiOmitList(List<IUiOmitItem> excludeObjects, List<IUiOmitItem> includeObjects)
        {
            _excludeObjects = excludeObjects;
            _includeObjects = includeObjects;
        }

        public IEnumerable<IUiOmitItem> GetIncludeObjects() => _includeObjects;

        public IEnumerable<IUiOmitItem> GetExcludeObjects() => _excludeObjects;

        public bool IsEmpty() => !_includeObjects.Any() && !_excludeObjects.Any();
    }
}
