/*
 * Holds the settings of one notification profile, covering account, OU and group filters,
 * notification day periods, SMS options, sender address and credentials, which XmlSerializer reads
 * and writes under the root element PENConfiguration. Most settings are a private field with a
 * property that is serialized under the name in its XmlElement attribute, and members marked
 * XmlIgnore stay out of the XML. One flag, BNotifyManagersOnlyAboutAccounts, is kept in the
 * registry instead, keyed by the decoded DomainName and cached after the first successful read.
 * The constructor fills the defaults, and ScheduleTaskCommandLineCreator copies these values,
 * along with the MailAddresses inherited from MailRecipientsProvider, into a CTaskInfo.
 */
using System.Collections;
using System.Xml.Serialization;
using EllaVan.ChangeReporterProviderInterfaces;
using sessioninterfaces;
using PENLib;
using System.Diagnostics;
using System.Collections.Generic;

namespace EllaVan.PENProvider.PENConfiguration
{
    [XmlRoot("PENConfiguration", Namespace = null, IsNullable = false)]
    public class PENConfiguration : ChangeReporterProviderInterfaces.MailRecipientsProvider
    {
        /// <summary>
        /// Cache for the registry-backed flag; null means no value has yet been read and parsed
        /// successfully.
        /// </summary>
        bool? bNotifyManageresOnlyAboutAccounts = null;

        [XmlIgnore]
        public bool BNotifyManagersOnlyAboutAccounts
        {
            get
            {
                // The registry is read only while the cache is empty, so after one successful read
                // or any set, later gets return the cached value.
                if (!bNotifyManageresOnlyAboutAccounts.HasValue)
                {
                    bool val;
                    // The registry key comes from DomainName after
                    // ConvertEncodedManObjNameToNormal, so DomainName must be set before the first
                    // get; the value name must match, letter for letter, the one the setter
                    // writes.
                    object o = HelperFunc.GetRegistryValue(
                        Shared_Methods.ConvertEncodedManObjNameToNormal(DomainName), "bNotifyManageresOnlyAboutAccounts");
                    // A missing value becomes the text "NULL", which bool.TryParse rejects, so it
                    // goes to the error branch; stored "True" or "false" parse because TryParse
                    // ignores case.
                    if (bool.TryParse(o == null ? "NULL" : o.ToString(), out val))
                    {
                        bNotifyManageresOnlyAboutAccounts = val;
                    }
                    else
                    {
                        // The cache stays null here, so every later get reads the registry again
                        // until a parsable value appears.
                        Trace.TraceError("Unable to convert stored value");
                    }
                }
                // With nothing cached this returns false, the default of bool.
                return bNotifyManageresOnlyAboutAccounts.GetValueOrDefault();
            }
            set
            {
                // The cache is updated before the registry write, so the next get returns this
                // value without reading the registry.
                bNotifyManageresOnlyAboutAccounts = value;
                HelperFunc.SetRegistryValue(
                    Shared_Methods.ConvertEncodedManObjNameToNormal(DomainName),
                    "bNotifyManageresOnlyAboutAccounts",
                    value);
            }
        }

        private readonly bool bUseAgents;
        [XmlElement(ElementName = "UseAgents")]
        public bool UseAgents
        {
            get { return bUseAgents; }
        }

        /// <summary>
        /// Starts as true, and the constructor leaves it that way.
        /// </summary>
        private bool _TrackExpiringUsers = true;
        [XmlElement(ElementName = "TrackExpiringUsers")]
        public bool TrackExpiringUsers
        {
            get { return _TrackExpiringUsers; }
            set { _TrackExpiringUsers = value; }
        }

        /// <summary>
        /// Serialized as DayExpPeriodAdmNotify; the constructor sets 14, and it is copied to
        /// CTaskInfo.NDayExpPeriodAdmNotify.
        /// </summary>
        private int DayExpPeriod;
        [XmlElement(ElementName = "DayExpPeriodAdmNotify")]
        public int DayExpPeriodAdmNotify
        {
            get { return DayExpPeriod; }
            set { DayExpPeriod = value; }
        }

        /// <summary>
        /// The constructor sets this to true, so a new instance notifies users despite this
        /// initializer.
        /// </summary>
        private bool _bNotifyUser = false;
        [XmlElement(ElementName = "bNotifyUser")]
        public bool bNotifyUser
        {
            get { return _bNotifyUser; }
            set { _bNotifyUser = value; }
        }

        private bool _bNotifyAdmins = false;
        [XmlElement(ElementName = "bNotifyAdmins")]
        public bool bNotifyAdmins
        {
            get { return _bNotifyAdmins; }
            set { _bNotifyAdmins = value; }
        }

        private bool _bNotifyManagers = false;
        [XmlElement(ElementName = "bNotifyManagers")]
        public bool bNotifyManagers
        {
            get { return _bNotifyManagers; }
            set { _bNotifyManagers = value; }
        }

        private bool _bFilterByAccountName = false;
        [XmlElement(ElementName = "bFilterByAccountName")]
        public bool bFilterByAccountName
        {
            get { return _bFilterByAccountName; }
            set { _bFilterByAccountName = value; }
        }

        /// <summary>
        /// Serialized, but ScheduleTaskCommandLineCreator replaces it with the type of the managed
        /// object before passing it on.
        /// </summary>
        private bool _bIsOU = false;
        [XmlElement(ElementName = "bIsOU")]
        public bool bIsOU
        {
            get { return _bIsOU; }
            set { _bIsOU = value; }
        }

        private bool _bFilterByOU = false;
        [XmlElement(ElementName = "bFilterByOU")]
        public bool bFilterByOU
        {
            get { return _bFilterByOU; }
            set { _bFilterByOU = value; }
        }

        private bool _bFilterByGroup = false;
        [XmlElement(ElementName = "bFilterByGroup")]
        public bool bFilterByGroup
        {
            get { return _bFilterByGroup; }
            set { _bFilterByGroup = value; }
        }

        private bool _bIgnoreNextLogonChangePwdUsers = true;
        [XmlElement(ElementName = "bIgnoreNextLogonChangePwdUsers")]
        public bool bIgnoreNextLogonChangePwdUsers
        {
            get { return _bIgnoreNextLogonChangePwdUsers; }
            set { _bIgnoreNextLogonChangePwdUsers = value; }
        }

        private bool _bIgnorePwdNeverExpUsers = true;
        [XmlElement(ElementName = "bIgnorePwdNeverExpUsers")]
        public bool bIgnorePwdNeverExpUsers
        {
            get { return _bIgnorePwdNeverExpUsers; }
            set { _bIgnorePwdNeverExpUsers = value; }
        }

        private bool _bIgnoreUsersWithoutEmails = true;
        [XmlElement(ElementName = "bIgnoreUsersWithoutEmails")]
        public bool bIgnoreUsersWithoutEmails
        {
            get { return _bIgnoreUsersWithoutEmails; }
            set { _bIgnoreUsersWithoutEmails = value; }
        }
       
        private bool _bIgnoreExpiredUsers = false;
        [XmlElement(ElementName = "bIgnoreExpiredUsers")]
        public bool bIgnoreExpiredUsers
        {
            get { return _bIgnoreExpiredUsers; }
            set { _bIgnoreExpiredUsers = value; }
        }

        private bool _bCommercialControlsEnabled = true;
        [XmlElement(ElementName = "bCommercialControlsEnabled")]
        public bool bCommercialControlsEnabled
        {
            get { return _bCommercialControlsEnabled; }
            set { _bCommercialControlsEnabled = value; }
        }

        private bool _bSingleUsrExp = true;
        [XmlElement(ElementName = "bSingleUsrExp")]
        public bool bSingleUsrExp
        {
            get { return _bSingleUsrExp; }
            set { _bSingleUsrExp = value; }
        }

        private bool _isUseCSV = false;
        [XmlElement(ElementName = "isUseCSV")]
        public bool IsUseCSV
        {
            get { return _isUseCSV; }
            set { _isUseCSV = value; }
        }

        /// <summary>
        /// Created here so a new instance never holds null credentials; deserialization may assign
        /// another instance.
        /// </summary>
        private Credentials _creds = new Credentials();
        [XmlElement(ElementName = "credsCredentials")]
        public Credentials credsCredentials
        {
            get { return _creds; }
            set { _creds = value; }
        }

        /// <summary>
        /// Public fields without XmlIgnore, such as this one, are serialized by XmlSerializer under
        /// their field names.
        /// </summary>
        public bool BSingleAccountExp = false;                                             //send single message notification for all exp users

        public int nDayAccountExpPeriod = 14;                                              //account exp period

        public bool bSMSSingleUsrExp = true;                                               //send single SMS message

        [XmlIgnore]
        public string AdminReportTemplate;                                                  // contain html template fo admin report

        [XmlIgnore]
        public string ManagerReportTemplate;                                                //certain manager template

        [XmlIgnore]
        public string AccountExpTemplate;                                                   //templates for account expiration notifications

        /// <summary>
        /// Four empty slots that are never written to the XML, unlike the SMS array below, which
        /// has no XmlIgnore.
        /// </summary>
        [XmlIgnore]
        public string[] UserReportTemplates = new string[] { string.Empty, string.Empty, string.Empty, string.Empty };	//contain chosen html templates for users report

        public string[] UserSMSReportTemplates = new string[] { string.Empty, string.Empty, string.Empty, string.Empty };	//contain chosen html templates for user sms report

        public string strProvider = string.Empty;		                                    //provider name for sending sms report

        public string strPropertyForEmailAdress = string.Empty;                             //Property for email address

        private bool bUseAlterFromAdress;                                                   //Using of alt account from address               
        public bool BUseAlterFromAddress
        {
            get { return bUseAlterFromAdress; }
            set { bUseAlterFromAdress = value; }
        }

        private string strAlterFrom = string.Empty;                                         //Alter account from address
        public string StrAlterFrom
        {
            get { return strAlterFrom; }
            set { strAlterFrom = value; }
        }

        /// <summary>
        /// Backing field for DomainName, which is also the source of the registry key used by
        /// BNotifyManagersOnlyAboutAccounts.
        /// </summary>
        private string domainName = string.Empty;

        public bool SendSms;                                                                //Flag to send Sms

        [XmlElement(ElementName = "DomainName")]
        public string DomainName
        {
            get { return domainName; }
            set { domainName = value; }
        }

        /// <summary>
        /// Four day counts, set to 14, 14, 7, 3 by the constructor and handed by reference to
        /// CTaskInfo.NDayExpPeriodNotify.
        /// </summary>
        public int[] _nDayExpPeriodNotify;

        /// <summary>
        /// Specifies period for notification message delivery to user by SMS
        /// </summary>
        public int[] nSMSDayExpPeriodNotify;

        /// <summary>
        /// Working only with fine graded policies
        /// </summary>
        public bool isWorkOnlyWithFineGrandedPolicies = false;

        /// <summary>
        /// Specifies maximum password age taken from the password policy of AD Domain
        /// </summary>
        public int? nManMAXPwdAge = null;

        /// <summary>
        /// Constructor - creates array lists for ou, groups and users wildcards.
        /// </summary>
        public PENConfiguration()
        {
            _bFilterByAccountName = false;
            _bNotifyAdmins = false;
            _bNotifyUser = true;
            isWorkOnlyWithFineGrandedPolicies = false;

            // Both arrays start with the same four numbers but are separate instances, so changing
            // one does not change the other.
            _nDayExpPeriodNotify = new int[] { 14, 14, 7, 3 };
            nSMSDayExpPeriodNotify = new int[] { 14, 14, 7, 3 };

            DayExpPeriod = 14;
            _bFilterByOU = false;
            _bFilterByGroup = false;
            SendSms = false;
        
            // The filter lists start empty rather than null; ScheduleTaskCommandLineCreator passes
            // these same instances to CTaskInfo.
            lstOUs = new ArrayList();
            lstGroups = new ArrayList();
            lstUsersWildcards = new ArrayList();
        }

        public ArrayList lstOUs;                                        //array-list of ou for inclusion

        public ArrayList lstGroups;                                     //array-list of string - list of groups' accounts for inclusion

        public ArrayList lstUsersWildcards;                             //array-list of users with wildcards for inclusion
    }
}
