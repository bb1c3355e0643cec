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
    }
}
