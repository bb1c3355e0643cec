// Part of Ellavan.UAVR.Configuration, missing from the tree and written from its callers (158
// ConfigurationHelper, 175): a managed object's configuration as the UAVR server holds it.
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Configuration
{
    [DataContract]
    public class ServerConfiguration
    {
        [DataMember] public bool configurationEnabled;
        [DataMember] public int sessionReportInterval;
        [DataMember] public bool videoRetentionEnabled;
        [DataMember] public int videoRetentionPeriodDays;
        [DataMember] public VideoConfiguration videoCfg;
        [DataMember] public ApplicationFilterConfiguration appFilterCfg;
        [DataMember] public MailConfiguration mailCfg;
        [DataMember] public Ellavan.UAVR.Configuration.SessionConfiguration sessionCfg;
        [DataMember] public UserFilterConfiguration userCfg;

        /// <summary>What the agents of this managed object are sent.</summary>
        public Ellavan.UAVR.Configuration.AgentConfiguration GetAgentConfiguration() =>
            new Ellavan.UAVR.Configuration.AgentConfiguration
            {
                ConfigurationEnabled = configurationEnabled,
                SessionReportInterval = sessionReportInterval,
                VideoConfiguration = videoCfg,
                ApplicationFilterConfiguration = appFilterCfg,
                SessionConfiguration = sessionCfg,
                UserFilterConfiguration = userCfg
            };
    }

    [DataContract]
    public class VideoConfiguration
    {
        [DataMember] public bool recordingEnabled;
        [DataMember] public int bitLoss;
        [DataMember] public double fps;
        [DataMember] public bool grayscale;
        [DataMember] public int idlePeriod;
        [DataMember] public int keyframes;
    }

    [DataContract]
    public class ApplicationFilterItem
    {
        public ApplicationFilterItem(string application, string windowName)
        {
            this.application = application;
            this.windowName = windowName;
        }

        [DataMember] public string application;
        [DataMember] public string windowName;
    }

    [DataContract]
    public class ApplicationFilterList
    {
        [DataMember] public bool enabled;
        [DataMember] public List<ApplicationFilterItem> appList;
    }

    [DataContract]
    public class ApplicationFilterConfiguration
    {
        [DataMember] public ApplicationFilterList excludeList;
        [DataMember] public ApplicationFilterList includeList;
    }

    [DataContract]
    public class MailAddress
    {
        [DataMember] public string Address;
        [DataMember] public bool Checked;
    }

    [DataContract]
    public class MailConfiguration
    {
        [DataMember] public bool IsEnabled;
        /// <summary>Hours between two reports.</summary>
        [DataMember] public int ReportPeriod;
        [DataMember] public TimeSpan ReportStartTime;
        [DataMember] public bool AttachDetailsAsCSV;
        [DataMember] public bool CompressAttachments;
        [DataMember] public List<MailAddress> MailAddresses;

        public string ReportStartTimeString => ReportStartTime.ToString();
    }

    [DataContract]
    public class UserFilterEntry
    {
        [DataMember] public string accountName;
        [DataMember] public string displayName;
        [DataMember] public string schemaType;
        [DataMember] public string sid;
    }

    [DataContract]
    public class UserFilterConfiguration
    {
        [DataMember] public bool useExcludeFilter;
        [DataMember] public bool useIncludeFilter;
        [DataMember] public List<UserFilterEntry> includeFilter;
        [DataMember] public List<UserFilterEntry> excludeFilter;
    }
}

namespace Ellavan.UAVR.Configuration
{
    [DataContract]
    public class SessionConfiguration
    {
        /// <summary>0 when the idle timeout is omitted.</summary>
        [DataMember] public uint IdleTimeout;
        [DataMember] public uint MaxSessionLength;
        [DataMember] public uint NonVideoSessionLength;
        [DataMember] public long MinFreeSpace;
        [DataMember] public string PrivacyMessage;
        [DataMember] public bool PrivacyMessageEnabled;
        [DataMember] public string UserStoragePath;
    }
}
