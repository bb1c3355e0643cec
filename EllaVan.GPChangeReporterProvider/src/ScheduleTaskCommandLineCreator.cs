/*
 * Builds the argument string for a scheduled change-collection task. It either edits an existing
 * argument string or composes a new one from saved settings, and CreateTaskScheduleCommandLine
 * picks the path by whether the incoming string is empty. Both paths read SMTP, repository and
 * reporting values from the client proxy's configurator. Mail recipients, provider enablement and
 * integration flags come from a GPCRConfigurator loaded from the provider configuration. Options
 * are written as "Name = value" pairs separated by single spaces, so the editing path can find
 * each one by name and replace its value up to the next space.
 */
using System;
using System.Collections.Generic;
using Microsoft.ManagementConsole;
using EllaVan;
using System.Web;

namespace EllaVan.GPChangeReporterProvider
{
    public class ScheduleTaskCommandLineCreator : ChangeReporterProviderInterfaces.IScheduleTaskCommandLineCreator
    {

        #region Private fields
        //Option params
        protected static string EQUAL = " = ";
        /// <summary>
        /// Marks the end of an option value: InsertOrReplaceOption takes everything from just after
        /// "Name = " up to the next space as the value. Values must therefore hold no spaces, which
        /// the URL-encoded path satisfies.
        /// </summary>
        protected static string SPACE = " ";
        /// <summary>
        /// Joins the mail recipient list into one option value, so two recipients become a single
        /// value with a ';' between them and no spaces.
        /// </summary>
        protected static string SEPARATOR = ";";

        /// <summary>
        /// Option keys are found with a case-sensitive IndexOf in InsertOrReplaceOption. If a key's
        /// spelling or case changes, existing task strings no longer match it, and the option is
        /// appended again instead of being replaced.
        /// </summary>
        protected static string OPTION_DOMAIN_NAME = "DomainName";
        protected static string OPTION_SMTP_SRV = "SmtpServer";
        protected static string OPTION_SMTP_SRV_PORT = "SmtpPort";
        protected static string OPTION_SMTP_SRV_USER = "FromAddress";
        protected static string OPTION_SMTP_SRV_PASS = "smtppassword";
        protected static string OPTION_SMTP_NOTIFY_ADMIND = "notifyadmind";
        protected static string OPTION_ADMINS = "MailRecipients";
        protected static string OPTION_POLICY_ADMINS = "AdminMailRecipients";
        protected static string OPTION_SAVE_PATH = "path";
        protected static string OPTION_STORE_ON = "storing";
        protected static string OPTION_AGENTS = "EnableAgents";
        protected static string OPTION_STORE_MONTHS = "storingmonths";
        protected static string OPTION_SAVE_TODB = "databasestoring";
        protected static string OPTION_COLLECT_GP = "CollectGP";
        protected static string OPTION_COLLECT_EX = "CollectExtensionSF";

        protected static string OPTION_USER_NAME = "reportinguser";
        protected static string OPTION_USER_PASSWORD = "userpassword";
        protected static string OPTION_USE_AUTHENTIFICATION = "UseAuthentification";

        protected static string OPTION_USE_SSL = "usessl";
        protected static string OPTION_USE_SSL_IMPLICED = "usesslimplied";
        protected static string OPTION_SCOM_INTEGRATION_GPCR = "SCOMIntegrationGPCR";

        /// <summary>
        /// Appended to the repository's StoreDataPath, and the result is URL-encoded to form the
        /// value of the path option.
        /// </summary>
        private static readonly string OPTION_STORE_DB_PATH = @"\Config\GPCR.db";
        #endregion

        #region Implementation of IScheduleTaskCommandLineCreator
        /// <summary>
        /// An empty strTaskParameters selects a fresh build from saved settings, and any non-empty
        /// string is edited option by option. A null string throws NullReferenceException at the
        /// Length check.
        /// </summary>
        public string CreateTaskScheduleCommandLine(ChangeReporterProviderInterfaces.IChangeReporterProviderClientProxy clientProxy, string strTaskParameters)
        {
            string strTaskCreateString = string.Empty;
            
            // create from task
            if (strTaskParameters.Length > 0)
                strTaskCreateString = CreateStaskScheduleCommandLineFromTaskParameters(clientProxy, strTaskParameters);
            // create from props
            else
                strTaskCreateString = CreateTaskScheduleCommandLineFromPersistedProps(clientProxy);
            
            return strTaskCreateString;
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Starts from the existing argument string and rewrites the listed options one after
        /// another, each call taking the previous result. This keeps the order of options already
        /// in the string and appends missing ones at the end. Options not set here, such as
        /// MailRecipients, EnableAgents and CollectExtensionSF, keep whatever value the existing
        /// string holds. Unlike the fresh build, databasestoring takes the configured
        /// SQLReportingEnabled value.
        /// </summary>
        private string CreateStaskScheduleCommandLineFromTaskParameters(ChangeReporterProviderInterfaces.IChangeReporterProviderClientProxy clientProxy, string strTaskParameters)
        {
            string taskString = strTaskParameters;

            ChangeReporterConfigurator.ChangeReporterConfigurator ChangeReporterConfigurator = (ChangeReporterConfigurator.ChangeReporterConfigurator)clientProxy.ChangeReporterConfigurator;
            GPCRConfigurator GPConfigurator = new GPCRConfigurator();
            GPConfigurator.Load(clientProxy.ProviderConfiguration);

            taskString = InsertOrReplaceOption(ChangeReporterConfigurator, taskString, OPTION_DOMAIN_NAME, sessioninterfaces.Shared_Methods.ConvertEncodedManObjNameToNormal(clientProxy.ManagedObjectName));
            taskString = InsertOrReplaceOption(ChangeReporterConfigurator, taskString, OPTION_SMTP_SRV, ChangeReporterConfigurator.Configuration.Settings.SMTPSettings.ServerName);
            taskString = InsertOrReplaceOption(ChangeReporterConfigurator, taskString, OPTION_SMTP_SRV_PORT, ChangeReporterConfigurator.Configuration.Settings.SMTPSettings.Port);
            taskString = InsertOrReplaceOption(ChangeReporterConfigurator, taskString, OPTION_SMTP_SRV_USER, ChangeReporterConfigurator.Configuration.Settings.SMTPSettings.FromAddress);
            // The plain SMTP password option is always written empty; the password is carried
            // encrypted under userpassword further down.
            taskString = InsertOrReplaceOption(ChangeReporterConfigurator, taskString, OPTION_SMTP_SRV_PASS, string.Empty);
            taskString = InsertOrReplaceOption(ChangeReporterConfigurator, taskString, OPTION_POLICY_ADMINS, GetMailAddresses(GPConfigurator));
            taskString = InsertOrReplaceOption(ChangeReporterConfigurator, taskString, OPTION_SAVE_PATH, CreateDBPathParameter(ChangeReporterConfigurator));
            taskString = InsertOrReplaceOption(ChangeReporterConfigurator, taskString, OPTION_STORE_ON, ChangeReporterConfigurator.Configuration.Settings.RepositorySettings.LongTermArchivingPeriodEnabled);
            taskString = InsertOrReplaceOption(ChangeReporterConfigurator, taskString, OPTION_STORE_MONTHS, ChangeReporterConfigurator.Configuration.Settings.RepositorySettings.LongTermArchivingPeriod);
            taskString = InsertOrReplaceOption(ChangeReporterConfigurator, taskString, OPTION_SAVE_TODB, ChangeReporterConfigurator.Configuration.Settings.SQLReportingSettings.SQLReportingEnabled);
            taskString = InsertOrReplaceOption(ChangeReporterConfigurator, taskString, OPTION_COLLECT_GP, GPConfigurator.Configuration.EnableProvider);

            taskString = InsertOrReplaceOption(ChangeReporterConfigurator, taskString, OPTION_USER_NAME, ChangeReporterConfigurator.Configuration.Settings.SMTPSettings.UserName);
            taskString = InsertOrReplaceOption(ChangeReporterConfigurator, taskString, OPTION_USE_AUTHENTIFICATION, ChangeReporterConfigurator.Configuration.Settings.SMTPSettings.UseSmtpAuthChecked);
            taskString = InsertOrReplaceOption(ChangeReporterConfigurator, taskString, OPTION_USER_PASSWORD, sessioninterfaces.EllaVanEncription.Encrypt(ChangeReporterConfigurator.Configuration.Settings.SMTPSettings.FIPSUnencryptedUserPassword));
            taskString = InsertOrReplaceOption(ChangeReporterConfigurator, taskString, OPTION_USE_SSL, ChangeReporterConfigurator.Configuration.Settings.SMTPSettings.UseSSL);
            taskString = InsertOrReplaceOption(ChangeReporterConfigurator, taskString, OPTION_USE_SSL_IMPLICED, ChangeReporterConfigurator.Configuration.Settings.SMTPSettings.UseSSLImpliced);
            taskString = InsertOrReplaceOption(ChangeReporterConfigurator, taskString, OPTION_SCOM_INTEGRATION_GPCR, GPConfigurator.Configuration.bSCOMIntegrationGPCR);

            return taskString;
        }

        /// <summary>
        /// Finds "Name = " in taskString and swaps the text after it, up to the next space or the
        /// end of the string, for optionValue formatted by string.Format (bools become "True" or
        /// "False"). Example: in "-f x SmtpPort = 25 usessl = False", setting SmtpPort to 587
        /// removes the two characters "25" and inserts "587". If "Name = " is absent, " Name =
        /// value" is appended instead. A value that contains spaces is replaced only up to its
        /// first space.
        /// </summary>
        private string InsertOrReplaceOption<T>(ChangeReporterConfigurator.ChangeReporterConfigurator ChangeReporterConfigurator, string taskString, string optionName, T optionValue)
        {
            string newTaskString = string.Empty;
            string searchedText = string.Format("{0} = ", optionName);
            int nIndex = taskString.IndexOf(searchedText);

            // if option isn't contained - add it
            if (nIndex == -1)
            {
                // The leading space keeps the appended pair separated from the previous value.
                searchedText = string.Format(" {0} = {1}", optionName, optionValue);
                newTaskString = taskString.Insert(taskString.Length, searchedText);

                return newTaskString;
            }

            // if option was contained - replace it
            int nIndexSpace = taskString.IndexOf(SPACE, nIndex + searchedText.Length);
            // With no space after the value, the value is accepted as running to the end of the
            // string only when this option's " = " is the last one in the string. Otherwise
            // ArgumentException is thrown.
            if (nIndexSpace == -1)
            {
                // if option is last in the string
                int nIndexEqual = taskString.LastIndexOf(EQUAL);
                // This expression is the position of the " = " inside the match. Example: "usessl
                // = " found at index 10 is 9 characters long, so 10 + 9 - 3 = 16, which is where "
                // = " starts after the six letters of usessl.
                if (nIndexEqual == nIndex + searchedText.Length - EQUAL.Length)
                {
                    nIndexSpace = taskString.Length;
                }
                else
                    throw new System.ArgumentException();
            }

            // This is the length of the old value. It is zero for an empty value such as
            // "smtppassword =  next", because the separating space sits directly after "= ".
            int nLength = nIndexSpace - (nIndex + searchedText.Length);
            if (nIndexSpace - (nIndex + searchedText.Length) < 0)
                throw new System.ArgumentException();

            // remove old value 
            newTaskString = taskString.Remove(nIndex + searchedText.Length, nLength);
            // add new value
            string insertedString = string.Format("{0}", optionValue);
            // The new value goes in at the same offset where the old one was removed, so the rest
            // of the string shifts but is otherwise unchanged.
            newTaskString = newTaskString.Insert(nIndex + searchedText.Length, insertedString);

            return newTaskString;
        }

        /// <summary>
        /// Builds a new argument string from the settings. Format argument {0}, the DomainName
        /// option name, is not in the template. The domain goes quoted after -f, and later options
        /// follow as "Name = value" pairs separated by single spaces, the form that
        /// InsertOrReplaceOption finds when the task is edited later.
        /// </summary>
        private string CreateTaskScheduleCommandLineFromPersistedProps(ChangeReporterProviderInterfaces.IChangeReporterProviderClientProxy clientProxy)
        {
            string strResult = string.Empty;
            string strPass = string.Empty;

            ChangeReporterConfigurator.ChangeReporterConfigurator ChangeReporterConfigurator = (ChangeReporterConfigurator.ChangeReporterConfigurator)clientProxy.ChangeReporterConfigurator;
            
            GPCRConfigurator GPCRCfg = new GPCRConfigurator();
            GPCRCfg.Load(clientProxy.ProviderConfiguration);

            string strExclideGPOs =  string.Empty;
            string strMailAddresses =  GetMailAddresses(GPCRCfg);

            // Each empty value (smtppassword and MailRecipients) leaves two spaces in a row, which
            // InsertOrReplaceOption later reads as an empty value.
            string template = @"-Take -f ""{1}"" {2} = {3} {4} = {5} {6} = {7} {8} = {9} {10} = {11} {12} = {13} {14} = {15} {16} = {17} {18} = {19} {20} = {21} {22} = {23} {24} = {25} {26} = {27} {28} = {29}";

            // Arguments come in name/value pairs matching the placeholder pairs. databasestoring
            // and CollectExtensionSF are fixed at false here, and the SMTP user password is
            // encrypted before insertion.
            strResult = string.Format(template, OPTION_DOMAIN_NAME, sessioninterfaces.Shared_Methods.ConvertEncodedManObjNameToNormal(clientProxy.ManagedObjectName), 
                                            OPTION_SMTP_SRV, ChangeReporterConfigurator.Configuration.Settings.SMTPSettings.ServerName,
                                            OPTION_SMTP_SRV_PORT, ChangeReporterConfigurator.Configuration.Settings.SMTPSettings.Port,
                                            OPTION_SMTP_SRV_USER, ChangeReporterConfigurator.Configuration.Settings.SMTPSettings.FromAddress,
                                            OPTION_SMTP_SRV_PASS, strPass,
                                            OPTION_ADMINS, strExclideGPOs,
                                            OPTION_POLICY_ADMINS, strMailAddresses,
                                            OPTION_SAVE_PATH, CreateDBPathParameter(ChangeReporterConfigurator),
                                            OPTION_STORE_ON, ChangeReporterConfigurator.Configuration.Settings.RepositorySettings.LongTermArchivingPeriodEnabled,
                                            OPTION_STORE_MONTHS, ChangeReporterConfigurator.Configuration.Settings.RepositorySettings.LongTermArchivingPeriod,
                                            OPTION_SAVE_TODB, false,
                                            OPTION_AGENTS, GPCRCfg.Configuration.UseAgents,
                                            OPTION_COLLECT_GP, GPCRCfg.Configuration.EnableProvider,
                                            OPTION_COLLECT_EX, false,

                                            OPTION_USER_NAME, ChangeReporterConfigurator.Configuration.Settings.SMTPSettings.UserName,
                                            OPTION_USE_AUTHENTIFICATION, ChangeReporterConfigurator.Configuration.Settings.SMTPSettings.UseSmtpAuthChecked,
                                            OPTION_USER_PASSWORD, sessioninterfaces.EllaVanEncription.Encrypt(ChangeReporterConfigurator.Configuration.Settings.SMTPSettings.FIPSUnencryptedUserPassword),
                                            OPTION_USE_SSL, ChangeReporterConfigurator.Configuration.Settings.SMTPSettings.UseSSL,
                                            OPTION_USE_SSL_IMPLICED, ChangeReporterConfigurator.Configuration.Settings.SMTPSettings.UseSSLImpliced,
                                            OPTION_SCOM_INTEGRATION_GPCR, GPCRCfg.Configuration.bSCOMIntegrationGPCR
                                            );

            return strResult;
        }

        /// <summary>
        /// Returns the database path URL-encoded and wrapped in double quotes. Example: a
        /// StoreDataPath of C:\Data gives "C%3a%5cData%5cConfig%5cGPCR.db" inside quotes. Because
        /// UrlEncode turns spaces into '+', the value has no spaces that could cut it short in
        /// InsertOrReplaceOption.
        /// </summary>
        private string CreateDBPathParameter(ChangeReporterConfigurator.ChangeReporterConfigurator ChangeReporterConfigurator)
        {
            string template = @"""{0}""";

            // escaping not allowed symbols in path
            string URIAdmGroups = HttpUtility.UrlEncode(ChangeReporterConfigurator.Configuration.Settings.RepositorySettings.StoreDataPath + OPTION_STORE_DB_PATH);

            return string.Format(template, URIAdmGroups);
        }

        /// <summary>
        /// Joins the configured recipient list with ';' via MailRecipientsProvider.
        /// </summary>
        private string GetMailAddresses(GPCRConfigurator GPConfigurator)
        {
            return ChangeReporterProviderInterfaces.MailRecipientsProvider.MailListToString(GPConfigurator.Configuration.MailAddresses, SEPARATOR);
        }

        #endregion
    }
}
