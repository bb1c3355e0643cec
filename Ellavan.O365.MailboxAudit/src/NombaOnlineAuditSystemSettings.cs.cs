/*
 * Holds the audit system options for the Exchange Online mailbox audit, bound to a fixed
 * audited-system GUID that is passed to the common base settings, plus owner notification,
 * collection limit and logging switches.
 */
using Ellavan.AuditCore.Common;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using System;
using System.Collections.Generic;
namespace Ellavan.O365.MailboxAudit
{
    public class NombaOnlineAuditSystemSettings : AuditSystemCommonSettings
    {
        /// <summary>
        /// Parsed once from a resource string when the type initialises; the Guid constructor
        /// throws if that string is malformed.
        /// </summary>
        public static readonly Guid ExchangeOnlineAuditedSystemGuid = new Guid(Ellavan.O365.ExchangeOnlineResources.CollectorResources.AuditedSystemGuidString);

       

        public NombaOnlineAuditSystemSettings() : base(ExchangeOnlineAuditedSystemGuid)
        {
            // Starts as an empty list, so callers can add owners without a null check.
            NotificationSelectedMailboxOwners = new List<MailAddressInfo>();
        }

        public bool NotificateMailboxOwners { get; set; }

        public bool NotifyOnlySelectedMailboxOwners { get; set; }

        public List<MailAddressInfo> NotificationSelectedMailboxOwners { get; set; }


        public int MaxCollectEvents { get; set; }

        public bool ExtendedLogging { get; set; }
    }
}
