/*
 * Holds the settings of one collector task for the audit system. Domain name, container id and
 * logon session storage are read through to the task info on every access. Reporting,
 * state-in-time and meta settings and the recipient list are created on first access and then
 * reused, so callers edit them in place.
 */
using System;
using System.Collections.Generic;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.ADA.Common.Utils;

namespace Ellavan.ADA.Common
{
    public class CollectorConfiguration : IAuditSystemConfiguration
    {
        private List<MailAddressInfo> m_changeSummaryRecipients;
        private ReportingSettings m_reportingSettings;
        private StateInTimeSettings m_stateInTimeSettings;
        private MetaInformation m_metaInformation;
        private CTaskInfo m_taskInfo;
        private bool m_compressAttachments;
        private bool m_attachDetailsAsCSV;

        /// <summary>
        /// The task info is kept as given, and the read-through properties fail if it is null.
        /// </summary>
        public CollectorConfiguration(CTaskInfo taskInfo)
        {
            m_taskInfo = taskInfo;            
        }

        /// <summary>
        /// Both attachment flags default to false until they are set.
        /// </summary>
        public bool CompressAttachments
        {
            get { return m_compressAttachments;}
            set { m_compressAttachments = value; }
        }

        public bool AttachDetailsAsCSV
        {
            get { return m_attachDetailsAsCSV; }
            set { m_attachDetailsAsCSV = value; }
        }

        /// <summary>
        /// The returned list is the stored one, so recipients that callers add persist.
        /// </summary>
        public IList<MailAddressInfo> ChangeSummaryRecipients
        {
            get
            {
                if (m_changeSummaryRecipients == null)
                {
                    m_changeSummaryRecipients = new List<MailAddressInfo>();
                }
                return m_changeSummaryRecipients;
            }
        }
   
        public string AuditedSystemName
        {
            get
            {
                return m_taskInfo.DomainName;
            }
        }

        public Guid ContainerId
        {
            get
            {
                return m_taskInfo.ContainerId;
            }
        }

        public ReportingSettings ReportingSettings
        {
            get
            {
                if (m_reportingSettings == null)
                {
                    m_reportingSettings = new ReportingSettings();
                }
                return m_reportingSettings;
            }
        }

        public StateInTimeSettings StateInTimeSettings
        {
            get
            {
                if (m_stateInTimeSettings == null)
                {
                    m_stateInTimeSettings = new StateInTimeSettings();
                }
                return m_stateInTimeSettings;
            }
        }
        public bool LogonSessionStorageEnabled
        {
            get
            {
                return m_taskInfo.LogonSessionStorageEnabled;
            }
        }

        /// <summary>
        /// Joins the reporting settings text, a line break, the state-in-time text and the upload
        /// batch size, with no separator between the last two. Calling it creates any settings
        /// object not yet made.
        /// </summary>
        public override string ToString()
        {
            return string.Format(
@"{0}{1}{2}{3}", 
             ReportingSettings,
             Environment.NewLine,
             StateInTimeSettings,
             MetaInformation.ActivityRecordUploadBatchSize);
        }

        public MetaInformation MetaInformation
        {
            get
            {
                if (m_metaInformation == null)
                {
                    m_metaInformation = new MetaInformation();
                }
                return m_metaInformation;
            }
        }
    }

}
