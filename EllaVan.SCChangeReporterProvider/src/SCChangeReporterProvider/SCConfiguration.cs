/*
 * XML-serialized settings of the provider: agent use, server audit setup, whether the provider is
 * enabled, and a Configuration object holding audit flags, plus recipient data from the
 * MailRecipientsProvider base. The two Mon_Info elements, "mi" and "mi_changes", act as setter
 * hooks. Assigning either runs UpdateAuditStructure, which unpacks any nonzero bitmask held in
 * mi_Audit into flags on the current Configuration object and then zeroes it. Because the flags
 * land in whichever object mi_Configuration holds at that moment, assigning Configuration
 * afterwards replaces them.
 */
using System.Xml.Serialization;
using EllaVan.ChangeReporterProviderInterfaces;
using SCMLib.TaskInfo.Version2;

namespace EllaVan.SCChangeReporterProvider
{
    [XmlRoot("SCConfiguration", IsNullable = false)]
    public class SCConfiguration : MailRecipientsProvider
    {
        /// <summary>
        /// True if Agents has been used for collecting changes.
        /// </summary>
        private bool mi_UseAgents = true;
        
        /// <summary>
        /// True if Agents have to be installed and servers have to be configured for collecting events.
        /// </summary>
        private bool mi_ConfigureAuditOnServers = false;

        /// <summary>
        /// Holds a bitmask only until UpdateAuditStructure converts it; afterwards it is 0, which
        /// is what MonInfo then returns.
        /// </summary>
        private SCMLib.TaskInfo.Version1.Mon_Info mi_Audit;
        private SCMLib.TaskInfo.Version1.Mon_Info mi_Audit_changes;
        /// <summary>
        /// EnableProvider defaults to true when its element is absent.
        /// </summary>
        private bool mi_Provider_Checked = true;

        /// <summary>
        /// The default Configuration is built for the current SCMLib edition.
        /// </summary>
        private Configuration mi_Configuration = new Configuration(SCMLib.Globals.Edition);

        /// <summary>
        /// True if Agents has been used for collecting changes.
        /// </summary>
        [XmlElement(ElementName = "UseAgents")]
        public bool UseAgents
        {
            get { return mi_UseAgents; }
            set { mi_UseAgents = value; }
        }

        /// <summary>
        /// True if Agents have to be installed and servers have to be configured for collecting events.
        /// </summary>
        [XmlElement(ElementName = "ConfigureAuditOnServers")]
        public bool ConfigureAuditOnServers
        {
            get { return mi_ConfigureAuditOnServers; }
            set { mi_ConfigureAuditOnServers = value; }
        }



        [XmlElement(ElementName = "mi")]
        public SCMLib.TaskInfo.Version1.Mon_Info MonInfo
        {
            get { return mi_Audit; }
            set
            {
                mi_Audit = value;
                UpdateAuditStructure();
            }
        }
        
        [XmlElement(ElementName = "mi_changes")]
        public SCMLib.TaskInfo.Version1.Mon_Info mi_changes
        {
            get { return mi_Audit_changes; }
            set
            {
                mi_Audit_changes = value;
                UpdateAuditStructure();
            }
        }

        [XmlElement(ElementName = "EnableProvider")]
        public bool EnableProvider
        {
            get { return mi_Provider_Checked; }
            set { mi_Provider_Checked = value; }
        }

        [XmlElement(ElementName = "Configuration")]
        public Configuration Configuration
        {
            get { return mi_Configuration; }
            set { mi_Configuration = value; }
        }


        private void UpdateAuditStructure()
        {
            // Zero means nothing to convert. Example: 0x601 sets Errors, Warnings and Information
            // true and each other individually assigned flag false.
            if (mi_Audit != 0)
            {
                mi_Configuration.Audit[ReportFlags.Errors] = ((int)mi_Audit & 0x00000200) != 0;
                mi_Configuration.Audit[ReportFlags.Warnings] = ((int)mi_Audit & 0x00000400) != 0;
                mi_Configuration.Audit[ReportFlags.Information] = ((int)mi_Audit & 0x00000001) != 0;
                mi_Configuration.Audit[ReportFlags.AccountEnabled] = ((int)mi_Audit & 0x00000010) != 0;
                mi_Configuration.Audit[ReportFlags.AccountDisabled] = ((int)mi_Audit & 0x00000020) != 0;
                mi_Configuration.Audit[ReportFlags.SecChanged] = ((int)mi_Audit & 0x00000100) != 0;
                mi_Configuration.Audit[ReportFlags.ExclusiveFileReads] = ((int)mi_Audit & 0x00000008) != 0;
                mi_Configuration.Audit[ReportFlags.AccessDeniedOnly] = ((int)mi_Audit & 0x00000002) != 0;

                // Bit 0x40 only adds the six logon and account flags; when it is clear they keep
                // their previous values instead of being cleared.
                if (((int)mi_Audit & 0x00000040) != 0)
                {
                    mi_Configuration.Audit |= (AuditType)(ReportFlags.ForEveryLogon) |
                                                        (AuditType)(ReportFlags.AccountLogon) |
                                                        (AuditType)(ReportFlags.AccountGroup) |
                                                        (AuditType)(ReportFlags.AccountUser) |
                                                        (AuditType)(ReportFlags.AccountComputer) |
                                                        (AuditType)(ReportFlags.AccountOther);
                }


                mi_Configuration.Audit[ReportFlags.Service] = ((int)mi_Audit & 0x00000004) != 0;
                mi_Configuration.Audit[ReportFlags.Default] = ((int)mi_Audit & 0x00000800) != 0;
                
                // Zeroing marks the mask as consumed, so a later setter call does not reapply it
                // over flags changed since.
                mi_Audit = 0;
            }
        }
    }

}
