/*
 * Holds the provider's settings as an XML-serializable object rooted at the FSConfiguration
 * element. FSConfigurator loads and saves it. ChangeReporterProvider reads EnableProvider to set
 * the scheduled task's Disabled flag and MailReadsAddresses to build the recipient text. Each
 * property is a plain get and set over a private field that has a default, so elements missing
 * from loaded XML leave those defaults in place.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml.Serialization;
using EllaVan.ChangeReporterProviderInterfaces;
using EllaVanLib;
using FSCRLib;
namespace EllaVan.FSChangeReporterProvider
{
    /// <summary>
    /// The element names given in these attributes, not the C# property names, form the stored XML,
    /// so changing an ElementName stops earlier saved configurations from filling that property.
    /// </summary>
    [XmlRoot("FSConfiguration", Namespace = null, IsNullable = false)]
    public class FSConfiguration : MailRecipientsProvider
    {
        #region ------------------  Internal fields  ---------------------
        private string password = string.Empty;
        private string login = string.Empty;
        private string fullPath = string.Empty;
        private string sharePath = string.Empty;
        private bool isDiffLogin = true;
        private bool isDiffPassword = true;
        private bool isDiffFullPath = true;
        private bool isDiffSharePath = true;
        /// <summary>
        /// Unlike modification, these CheckState fields have no initializer and start as
        /// CheckState.Unchecked, the enum's zero value.
        /// </summary>
        private CheckState failedModification;
       private CheckState failedReads;
        private CheckState modification = CheckState.Checked;
        private CheckState reads;
        private bool useAgent = false;
        private bool useShadowCopy = false;
       private CTaskInfo.ProcessingMode proc_mode = CTaskInfo.ProcessingMode.onLogEntry;
       private EmailReportDisposition email_disposition = EmailReportDisposition.Multiple;
        private List<MailAddress> mailReadsAccess = new List<MailAddress>();
        private bool enableProvider = true;


        /// <summary>
        /// XmlSerializer needs this public parameterless constructor to create the object when
        /// reading XML.
        /// </summary>
        public FSConfiguration()
        {
        }
        #endregion
        #region -------------  public properties  -------------------
        /// <summary>
        /// False makes UpdateScheduleTask set the task's Disabled flag, and true makes it clear
        /// that flag.
        /// </summary>
        [XmlElement(ElementName = "EnableProvider")]
        public bool EnableProvider
        {
            get { return enableProvider; }
            set { enableProvider = value; }
        }
        [XmlElement(ElementName = "UseAgent")]
        public bool UseAgent
        {
            get { return useAgent; }
            set { useAgent = value; }
        }

        [XmlElement(ElementName = "UseShadowCopy")]
        public bool UseShadowCopy
        {
            get { return useShadowCopy; }
            set { useShadowCopy = value; }
        }
        
        #region -----------  Event Announced changes  -----------------


        /// <summary>
        /// XmlSerializer writes these CheckState values as enum names such as Checked, so the
        /// stored text follows the enum member names.
        /// </summary>
        [XmlElement(ElementName = "Modification")]
        public CheckState Modification
        {
            get { return modification; }
            set
            {
                modification = value;
            }
        }

        [XmlElement(ElementName = "FailedModification")]
        public CheckState FailedModification
        {
            get { return failedModification; }
            set
            {
                failedModification = value;
            }
        }

        [XmlElement(ElementName = "Reads")]
        public CheckState Reads
        {
            get { return reads; }
            set
            {
                reads = value;
            }
        }

        [XmlElement(ElementName = "FailedReads")]
        public CheckState FailedReads
        {
            get { return failedReads; }
            set
            {
                failedReads = value;
            }
        }
        #endregion
        /// <summary>
        /// XmlElement on a list writes each address as its own repeated MailReadsAddresses element
        /// with no wrapping element; GetMailList lists only the entries whose Checked is true.
        /// </summary>
        [XmlElement(ElementName = "MailReadsAddresses")]
        public List<MailAddress> MailReadsAddresses
        {
            get { return mailReadsAccess; }
            set { mailReadsAccess = value; }
        }


        [XmlElement(ElementName = "Login")]
        public string Login
        {
            get { return login; }
            set { login = value; }
        }


        [XmlElement(ElementName = "FullPath")]
        public string FullPath
        {
            get { return fullPath; }
            set { fullPath = value; }
        }


        [XmlElement(ElementName = "SharePath")]
        public string SharePath
        {
            get { return sharePath; }
            set { sharePath = value; }
        }


        /// <summary>
        /// With no ElementName given, the element takes the property name, Password.
        /// </summary>
        [XmlElement()]
        public string Password
        {
            get { return password; }
            set { password = value; }
        }

        /// <summary>
        /// The stored names drop the Is prefix, so this property is written as DiffLogin, and the
        /// next three as DiffPassword, DiffFullPath and DiffSharePath.
        /// </summary>
        [XmlElement(ElementName = "DiffLogin")]
        public bool IsDiffLogin
        {
            get { return isDiffLogin; }
            set { isDiffLogin = value; }
        }

        [XmlElement(ElementName = "DiffPassword")]
        public bool IsDiffPassword
        {
            get { return isDiffPassword; }
            set { isDiffPassword = value; }
        }

        [XmlElement(ElementName = "DiffFullPath")]
        public bool IsDiffFullPath
        {
            get { return isDiffFullPath; }
            set { isDiffFullPath = value; }
        }
        [XmlElement(ElementName = "DiffSharePath")]
        public bool IsDiffSharePath
        {
            get { return isDiffSharePath; }
            set { isDiffSharePath = value; }
        }

        /// <summary>
        /// Stored under ProcessingMode rather than ProcMode; the default is onLogEntry.
        /// </summary>
        [XmlElement(ElementName = "ProcessingMode")]
        public CTaskInfo.ProcessingMode ProcMode
        {
            get { return proc_mode; }
            set { proc_mode = value; }
        }

        /// <summary>
        /// Stored under EmailReportDisposition; the default is Multiple.
        /// </summary>
        [XmlElement(ElementName = "EmailReportDisposition")]
        public EmailReportDisposition ReportDisposition
        {
            get { return email_disposition; }
            set { email_disposition = value; }
        }

    }
        #endregion
}
