using System;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.O365.ExchangeOnlineResources;

namespace Ellavan.O365.ExchangeOnline
{
    /// <summary>
    /// This class is used to configure the commmon settings for the audited system
    /// </summary>
    public class ExchangeOnlineAuditSystemSettings : AuditSystemCommonSettings
    {
        /// <summary>
        /// Parsed once from the resource string; a malformed value makes type initialization fail.
        /// </summary>
        public static readonly Guid ExchangeOnlineAuditedSystemGuid = new Guid(CollectorResources.AuditedSystemGuidString);

        /// <summary>Lost from the tree: the audited system's name, which the state-in-time database connections carry as their application name.</summary>
        public const string AuditedSystemName = "Exchange Online";

        /// <summary>Lost from the tree: the settings of the Exchange Online audited system.</summary>
        public ExchangeOnlineAuditSystemSettings()
            : base(ExchangeOnlineAuditedSystemGuid)
        {
        }
    }
}
