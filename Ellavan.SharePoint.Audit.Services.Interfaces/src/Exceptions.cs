// Written from its callers (171 SynchronizationTask: thrown when another host item already audits the
// same farm, caught to report the item that does).
using System;

namespace Ellavan.SharePoint.Audit.Services.Interfaces.Exceptions
{
    /// <summary>The farm is audited already, by the item of another container.</summary>
    [Serializable]
    public class FarmAlreadyAuditingException : Exception
    {
        public FarmAlreadyAuditingException(Guid farmId, string auditingContainerId, string auditingItemValue)
            : base(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                "The farm {0} is already audited by '{1}' in '{2}'.", farmId, auditingItemValue, auditingContainerId))
        {
            FarmId = farmId;
            AuditingFarmContainer = auditingContainerId;
            AuditingFarmServer = auditingItemValue;
        }

        public Guid FarmId { get; }

        /// <summary>The container whose item audits the farm.</summary>
        public string AuditingFarmContainer { get; }

        /// <summary>The item (the farm's server) that audits it.</summary>
        public string AuditingFarmServer { get; }
    }
}
