/*
 * Describes one mailbox operation entry together with an audit log data collection type. The
 * default factory puts several operation names into one semicolon-separated Operation string.
 */
using System.Xml.Serialization;
using Ellavan.O365.CloudServices.DataCollectionSettings;

namespace Ellavan.O365.ExchangeOnline.Settings
{
    public class ExcludedMailboxOperation
    {
        private string operation;
        private AuditLogDataCollectionType auditLogDataCollectionType;

        public string Operation { get => operation; set => operation = value; }

        public AuditLogDataCollectionType AuditLogDataCollectionType { get => auditLogDataCollectionType; set => auditLogDataCollectionType = value; }
    }
}
