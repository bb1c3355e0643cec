/*
 * Contract exposing an audited system's settings: summary recipients, name, reporting and
 * state-in-time settings, logon session storage, meta information and container ID. Only the two
 * attachment flags can be set.
 */
using System;
using System.Collections.Generic;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

namespace Ellavan.ADA.Common
{
    public interface IAuditSystemConfiguration
    {
        IList<MailAddressInfo> ChangeSummaryRecipients { get; }

        string AuditedSystemName { get; }

        ReportingSettings ReportingSettings { get; }

        StateInTimeSettings StateInTimeSettings { get; }

        bool LogonSessionStorageEnabled { get; }

        MetaInformation MetaInformation { get; }

        Guid ContainerId { get; }

        bool CompressAttachments { get; set; }

        bool AttachDetailsAsCSV { get; set; }
    }
}
