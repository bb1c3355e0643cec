// Part of PENLib, missing from the tree and written from its callers (137 PEN provider: the
// ScheduleTaskCommandLineCreator, the console page and the wizard page): the settings of one password
// expiration notification task, the file its engine reads. Stored with XmlSerializer.
using System.Collections;
using System.IO;
using System.Xml.Serialization;

namespace PENLib
{
    [XmlRoot("CTaskInfo")]
    public class CTaskInfo
    {
        /// <summary>The managed object (domain or OU) the task runs for.</summary>
        public string Profile;
        /// <summary>The name the task's sessions are kept under (an OU's full display name).</summary>
        public string profilenameforsessions;
        public string StrDomainName;

        public string SmtpServer;
        public int SmtpPort = 25;
        public string SmtpUserFrom;
        public bool SmtpAuth;
        public string SmtpUserName;
        /// <summary>Kept encrypted in the file (sessioninterfaces.EllaVanEncription).</summary>
        [XmlIgnore]
        public string SmtpPass;
        public bool SmtpUseSSL;
        public bool UseSSLImplicit;
        public bool BUseAlterFromAddress;
        public string StrAlterFrom;

        public bool BNotifyAdmins;
        [XmlArrayItem(typeof(string))]
        public ArrayList LstAdminAddrs = new ArrayList();
        public int NDayExpPeriodAdmNotify;
        public bool BNotifyUser;
        public bool BNotifyManagers;
        /// <summary>The days before expiry the users are notified on.</summary>
        public int[] NDayExpPeriodNotify = new int[4];
        public bool BSingleUsrExp;
        public bool TrackExpiringUsers;
        public bool BSingleAccountExp;
        public int nDayAccountExpPeriod;

        public bool BFilterByAccountName;
        [XmlArrayItem(typeof(string))]
        public ArrayList LstUsersWildcards = new ArrayList();
        public bool BisOU;
        public bool BFilterByOU;
        [XmlArrayItem(typeof(string))]
        public ArrayList LstOUs = new ArrayList();
        public bool BFilterByGroup;
        [XmlArrayItem(typeof(string))]
        public ArrayList LstGroups = new ArrayList();
        public bool BIgnoreNextLogonChangePwdUsers;
        public bool BIgnorePwdNeveExpUsers;
        public bool BIgnoreUsersWithoutEmails;
        public bool BIgnoreExpiredUsers;
        public bool IsWorkOnlyWithFineGrandedPolicies;
        /// <summary>The domain's maximum password age in days where it is set by hand; null takes the domain policy's.</summary>
        public int? NManMaxPwdAge;
        public bool IsUseCSV;

        public bool SendSms;
        public string StrProvider;
        public string StrPropertyForEmailAdress;
        public int[] NSmsDayExpPeriodNotify = new int[4];
        public bool BSmsSingleUsrExp;

        /// <summary>The account the task reads the directory with.</summary>
        public Credentials Credentials = new Credentials();

        /// <summary>The template files of the notifications (not stored: the console sets them from the managed object's folder).</summary>
        [XmlIgnore]
        public string[] UserReportTemplates = new string[4];
        [XmlIgnore]
        public string[] UserSmsReportTemplates = new string[4];

        [XmlElement("SmtpPass")]
        public string SmtpPassEncrypted
        {
            get { return string.IsNullOrEmpty(SmtpPass) ? SmtpPass : sessioninterfaces.EllaVanEncription.Encrypt(SmtpPass); }
            set { SmtpPass = string.IsNullOrEmpty(value) ? value : sessioninterfaces.EllaVanEncription.Decrypt(value); }
        }

        /// <summary>A task with the defaults: every list empty, four notification periods of 0 days.</summary>
        public static CTaskInfo GetDefault()
        {
            return new CTaskInfo();
        }

        /// <summary>Writes the task's settings to the file (its folder is made where missing).</summary>
        public void StoreTaskInfo(string path)
        {
            string folder = Path.GetDirectoryName(Path.GetFullPath(path));
            Directory.CreateDirectory(folder);
            using (StreamWriter writer = new StreamWriter(path))
                new XmlSerializer(typeof(CTaskInfo)).Serialize(writer, this);
        }
    }
}
