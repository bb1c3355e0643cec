/*
 * Turns a provider's stored PENConfiguration plus the global SMTP settings into a CTaskInfo, saves
 * it to a file and returns the encoded profile name as the scheduled task's command line.
 * CreateTaskScheduleCommandLine passes the proxy to getCommandLineSimple, which loads the
 * configuration, collects the checked admin addresses through GetMailAddresses, and replaces
 * DomainName and bIsOU with values taken from the proxy's ManagedObject through getDN and isOU.
 * The proxy must be a ProviderReference whose ManagedObject is a ManagedObject, and its
 * ChangeReporterConfigurator must be a ChangeReporterConfigurator, or the casts throw
 * InvalidCastException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using EllaVan.ChangeReporterConfigurator;
using EllaVan.ChangeReporterProviderInterfaces;
using System.IO;
using PENLib;
using sessioninterfaces;
using EllaVan.OrgUnitCRProviderType;

namespace EllaVan.PENProvider.PENConfiguration
{
    public class ScheduleTaskCommandLineCreator : EllaVan.ChangeReporterProviderInterfaces.IScheduleTaskCommandLineCreator
    {
        #region variables

        protected static string EQUAL = "=";

        protected static string SPACE = " ";

        /// <summary>
        /// GetMailAddresses joins addresses with this, and getCommandLineSimple splits them on ',',
        /// ';' and ' ', so a separator outside that set would merge the addresses into one entry.
        /// </summary>
        public static string SEPARATOR = ";";

        protected static string OPTION_DOMAIN_NAME = "--DomainName";

        protected static string OPTION_SMTP_SRV = "--SMTP_SERVER";

        protected static string OPTION_SMTP_SRV_PORT = "--SMTP_SERVER_PORT";

        protected static string OPTION_SMTP_SRV_USER = "--SMTP_SERVER_USER";

        protected static string OPTION_SMTP_SRV_PASS = "--SMTP_SERVER_PASS";

        protected static string OPTION_SMTP_NOTIFY_ADMIND = "--SMTP_NOTIFY_ADMIND";

        protected static string OPTION_ADMINS = "--ADMINS";

        protected static string OPTION_FILTER_ACC = "--FILTER_BY_ACC";

        protected static string OPTION_WILDCARDS = "--WILDCARDS";

        protected static string OPTION_ADM_EXP_INT = "--ADM_EXP_INT";

        protected static string OPTION_EXP_INT = "--EXP_INT";

        protected static string OPTION_NOTIFY_USER = "--NOTIFY_USER";

        protected static string OPTION_SINGLE_EXP_INT = "--SINGLE_EXP_INT";

        protected static string OPTION_IS_OU = "--IS_OU";

        protected static string OPTION_FILTER_OU = "--FILTER_BY_OU";

        protected static string OPTION_FILTER_GROUP = "--FILTER_BY_GROUP";

        protected static string OPTION_FILTER_OU_LST = "--FILTER_BY_OU_LST";

        protected static string OPTION_FILTER_GROUP_LST = "--FILTER_BY_GROUP_LST";

        protected static string OPTION_SMTP_AUTH = "--SMTP_AUTH";

        protected static string OPTION_SMTP_AUTHN = "--SMTP_AUTH_NAME";

        protected static string OPTION_SMTP_AUTHP = "--SMTP_AUTH_PASS";

        //begin_user add filter
        protected static string OPTION_ADV_IUCPNL = "--IGNORE_USER_CH_PWD_NEXT_LOGON";

        protected static string OPTION_ADV_IUPNE = "--IGNORE_USER_PASSWORD_NEVER_EXP";

        protected static string OPTION_ADV_IUNEA = "--IGNORE_USER_NO_EMAIL_ADDR";

        protected static string OPTION_ADV_IUPAE = "--IGNORE_USER_PASSWORD_ALREADY_EXP";

        //end_user add filter

        protected static string OPTION_USE_SSL = "--SMTP_USE_SSL";

        protected static string OPTION_USE_SSL_IMPLICED = "--SMTP_USE_SSL_IMPL";

        protected static string OPTION_SEND_SMS = "--SEND_SMS";

        protected static string OPTION_SEND_SMS_OPERATOR = "--STR_OPERATOR";

        protected static string OPTION_SEND_SMS_PROPERTY = "--STR_PROPERTY";

        protected static string OPTION_SEND_SMS_EXP_INT = "--SMS_EXP_INT";

        protected static string OPTION_SEND_SMS_SINGLE_EXP = "--SINGLE_EXP_INT_SMS";

        #endregion

        #region public methods

        /// <summary>
        /// The result is built only from clientProxy and is the value getCommandLineSimple returns.
        /// </summary>
        public string CreateTaskScheduleCommandLine(IChangeReporterProviderClientProxy clientProxy, string strTaskParameters)
        {
            return getCommandLineSimple(clientProxy);
        }

        #endregion

        #region protected methods
        /// <summary>
        /// Returns name of ManagedObject
        /// </summary>
        private string getDN(ManagedObject mo)
        {
            // Objects of any type other than OU keep their Name unchanged.
            string strType = mo.Name;
            // if it is OU take only DisplayName part before '/' sign 
            if (mo.TypeName.ToLower() == OUTypeDescriptor.ObjectTypeName)
            {
                // For example, the DisplayName "Sales/Europe" gives "Sales", and a DisplayName
                // without '/' is returned whole because Split then yields one element.
                strType = mo.DisplayName.Split('/')[0];
            }

            return strType;
        }

        /// <summary>
        /// Returns true if IChangeReporterProviderClientProxy is used in OU context
        /// </summary>
        private bool isOU(IChangeReporterProviderClientProxy icr)
        {
            // Throws InvalidCastException when icr is not a ProviderReference.
            ProviderReference pr = (ProviderReference)icr;
            ManagedObject mo = (ManagedObject)pr.ManagedObject;
            // TypeName is lowercased before it is compared with OUTypeDescriptor.ObjectTypeName.
            if (mo.TypeName.ToLower() == OUTypeDescriptor.ObjectTypeName)
                return true;
            return false;
        }

        /// <summary>
        /// Obtains name from ManagedObject 
        /// </summary>
        private string getDN(IChangeReporterProviderClientProxy icr)
        {
            ProviderReference pr = (ProviderReference)icr;
            ManagedObject mo = (ManagedObject)pr.ManagedObject;
            return getDN(mo);
        }
        #endregion

        #region private methods
        private string getCommandLineSimple(IChangeReporterProviderClientProxy icr)
        {
            //obtaining clientproxy from uc
            string strPassword = string.Empty;
            // The global configurator supplies the SMTP server, port, sender, authentication and
            // SSL settings copied below.
            EllaVan.ChangeReporterConfigurator.ChangeReporterConfigurator cr = (EllaVan.ChangeReporterConfigurator.ChangeReporterConfigurator)icr.ChangeReporterConfigurator;

            //declare PENCfg configurator and its configuration
            PENConfigurator pcfg = new PENConfigurator();
            // Load must run before pcfg.Configuration is read, and it is the source of every
            // provider setting copied below.
            pcfg.Load(icr.ProviderConfiguration);

            //take administrator adresses
            string admins = GetMailAddresses(pcfg);

            //if is ou set filter by path instead of ou name 
            pcfg.Configuration.DomainName = getDN(icr);
            // The stored DomainName and bIsOU are replaced here, so for an OU the DomainName keeps
            // only the part of the display name before the first '/'.
            pcfg.Configuration.bIsOU = isOU(icr);//get whether it is OU

            //for OU the full display name is used as profile name
            string strProfileName = getDN(icr);
            // An OU uses its full DisplayName as the profile name; for example, "Sales/Europe"
            // gives DomainName "Sales" but profile name "Sales/Europe", and any other object uses
            // its Name for both.
            if (isOU(icr))
            {
                strProfileName = ((ManagedObject)((ProviderReference)icr).ManagedObject).DisplayName;
            }

            //create taskinfo obj
            PENLib.CTaskInfo taskInfo = PENLib.CTaskInfo.GetDefault();

            //set necessary information to taskinfo class
            taskInfo.Profile = sessioninterfaces.Shared_Methods.ConvertEncodedManObjNameToNormal(pcfg.Configuration.DomainName);
            // Profile holds the decoded DomainName, while profilenameforsessions keeps the profile
            // name as built above.
            taskInfo.profilenameforsessions = strProfileName;
            taskInfo.SmtpServer = cr.Configuration.Settings.SMTPSettings.ServerName;
            taskInfo.SmtpPort = cr.Configuration.Settings.SMTPSettings.Port;
            taskInfo.SmtpUserFrom = cr.Configuration.Settings.SMTPSettings.FromAddress;
            // This empty value is replaced below by the SMTP password from the global settings.
            taskInfo.SmtpPass = strPassword;
            taskInfo.BNotifyAdmins = pcfg.Configuration.bNotifyAdmins;
            taskInfo.LstAdminAddrs = new ArrayList(admins.Split(new Char[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries));
            taskInfo.BFilterByAccountName = pcfg.Configuration.bFilterByAccountName;
            // The ArrayList is assigned by reference, so the task info and the configuration share
            // one list.
            taskInfo.LstUsersWildcards = pcfg.Configuration.lstUsersWildcards;
            taskInfo.NDayExpPeriodAdmNotify = pcfg.Configuration.DayExpPeriodAdmNotify;


            // The four-day array is also shared by reference, not copied.
            taskInfo.NDayExpPeriodNotify = pcfg.Configuration._nDayExpPeriodNotify;
            taskInfo.BSingleUsrExp = pcfg.Configuration.bSingleUsrExp;
            taskInfo.BNotifyUser = pcfg.Configuration.bNotifyUser;

            taskInfo.BisOU = pcfg.Configuration.bIsOU;
            taskInfo.BFilterByOU = pcfg.Configuration.bFilterByOU;
            taskInfo.BFilterByGroup = pcfg.Configuration.bFilterByGroup;

            taskInfo.LstOUs = pcfg.Configuration.lstOUs; ;
            taskInfo.LstGroups = pcfg.Configuration.lstGroups;

            taskInfo.SmtpAuth = cr.Configuration.Settings.SMTPSettings.UseSmtpAuthChecked;
            taskInfo.SmtpUserName = cr.Configuration.Settings.SMTPSettings.UserName;
            // Replaces the empty password set earlier with the unencrypted SMTP password, which is
            // stored in the task info along with the rest.
            taskInfo.SmtpPass = cr.Configuration.Settings.SMTPSettings.UnencryptedUserPassword;

            //begin_user add filter
            taskInfo.BIgnoreNextLogonChangePwdUsers = pcfg.Configuration.bIgnoreNextLogonChangePwdUsers;
            taskInfo.BIgnorePwdNeveExpUsers = pcfg.Configuration.bIgnorePwdNeverExpUsers;
            taskInfo.BIgnoreUsersWithoutEmails = pcfg.Configuration.bIgnoreUsersWithoutEmails;
            taskInfo.BIgnoreExpiredUsers = pcfg.Configuration.bIgnoreExpiredUsers;
            //end_user add filter

            taskInfo.SmtpUseSSL = cr.Configuration.Settings.SMTPSettings.UseSSL;
            taskInfo.UseSSLImplicit = cr.Configuration.Settings.SMTPSettings.UseSSLImpliced;

            taskInfo.SendSms = pcfg.Configuration.SendSms;
            taskInfo.StrProvider = pcfg.Configuration.strProvider;
            taskInfo.StrPropertyForEmailAdress = pcfg.Configuration.strPropertyForEmailAdress;
            taskInfo.NSmsDayExpPeriodNotify = pcfg.Configuration.nSMSDayExpPeriodNotify;
            taskInfo.BSmsSingleUsrExp = pcfg.Configuration.bSMSSingleUsrExp;
            // Decoded the same way as Profile.
            taskInfo.StrDomainName = Shared_Methods.ConvertEncodedManObjNameToNormal(pcfg.Configuration.DomainName);

            taskInfo.Credentials = pcfg.Configuration.credsCredentials;
            taskInfo.IsWorkOnlyWithFineGrandedPolicies = pcfg.Configuration.isWorkOnlyWithFineGrandedPolicies;

            taskInfo.BUseAlterFromAddress = pcfg.Configuration.BUseAlterFromAddress;
            taskInfo.StrAlterFrom = pcfg.Configuration.StrAlterFrom;

            taskInfo.BNotifyManagers = pcfg.Configuration.bNotifyManagers;
            taskInfo.TrackExpiringUsers = pcfg.Configuration.TrackExpiringUsers;
            taskInfo.BSingleAccountExp = pcfg.Configuration.BSingleAccountExp;
            taskInfo.nDayAccountExpPeriod = pcfg.Configuration.nDayAccountExpPeriod;
            taskInfo.IsUseCSV = pcfg.Configuration.IsUseCSV;

            // The file is named after the encoded profile name and placed in the console's default
            // path.
            taskInfo.StoreTaskInfo(Path.Combine(
                PENLib.HelperFunc.GetConsoleDefaultPath(), Shared_Methods.ConvertNormalToEncodedManObjName(strProfileName)));

            // Formatting with "{0}" yields the string unchanged, so the command line is just the
            // name of the file stored above.
            return string.Format("{0}", Shared_Methods.ConvertNormalToEncodedManObjName(strProfileName));
        }

        /// <summary>
        /// Returns semicolon separated list of mail adresses
        /// </summary>
        private string GetMailAddresses(PENConfigurator pcfg)
        {
            string addresses = string.Empty;

            // Only addresses marked Checked are collected.
            List<MailAddress> contains = pcfg.Configuration.MailAddresses.FindAll(delegate(MailAddress ma)
            {
                return ma.Checked;
            });

            foreach (MailAddress ma in contains)
            {
                // The separator follows every entry except the last, so checked addresses a, b and
                // c give "a;b;c", and no checked addresses give an empty string.
                addresses += (contains.IndexOf(ma) != (contains.Count - 1)) ? (ma.Mail + SEPARATOR) : (ma.Mail);
            }
            return addresses;
        }



        #endregion
    }



}
