/*
 * Builds or rewrites the argument string for a scheduled task from two configuration sources: the
 * proxy's ChangeReporterConfigurator, which supplies SMTP, repository and SQL settings, and an
 * ADCRConfigurator loaded from the proxy's provider configuration, which supplies mail recipients,
 * agents, reporting time and collection flags. The public entry point picks the path by whether
 * the caller passed an existing string. Empty input renders 21 switches from one format template.
 * Non-empty input is rewritten switch by switch through UpdateSwitchValue, each call taking the
 * previous call's output. Switches are written as ' -<Name>=value', and the OPTION_ strings serve
 * as those names in both paths.
 */
using System;
using System.Collections.Generic;

using EllaVan.ChangeReporterConfigurator;
using EllaVan.SnapInLib;
using EllaVan.ChangeReporterProviderInterfaces;

using sessioninterfaces;

namespace EllaVan.ADChangeReporterProvider
{
    public class ScheduleTaskCommandLineCreator : IScheduleTaskCommandLineCreator
    {

        #region static variables

        /// <summary>
        /// SPACE and EQUAL mark where a switch value ends when UpdateSwitchValue rewrites it;
        /// SEPARATOR is the delimiter handed to the mail-list join in GetEmailsList.
        /// </summary>
        protected static string EQUAL                               = "=";
        protected static string SPACE                               = " ";
        protected static string SEPARATOR                           = ";";

        /// <summary>
        /// Each option name is written after ' -' as a switch name and ends in '&gt;', so a search
        /// for ' -&lt;UseSSL&gt;' cannot match the start of ' -&lt;UseSSLimplied&gt;' or of any
        /// other longer name.
        /// </summary>
        protected static string OPTION_DOMAIN_NAME                  = "<DomainName>";

        protected static string OPTION_SMTP_SRV                     = "<SmtpSrv>";
        protected static string OPTION_SMTP_SRV_PORT                = "<SmtpSrvPort>";
        protected static string OPTION_SMTP_SRV_USER                = "<SmtpSrvUser>";
        protected static string OPTION_SMTP_SRV_PASS                = "<SmtpSrvPass>";
        protected static string OPTION_SMTP_NOTIFY_ADMIND           = "<NotifyAdmins>";
        protected static string OPTION_ADMINS                       = "<Admin>";

        protected static string OPTION_POLICY_ADMINS                = "<PolicyAdmins>";
        protected static string OPTION_SAVE_PATH                    = "<SavePath>";
        protected static string OPTION_STORE_ON                     = "<StoreOn>";
        protected static string OPTION_AGENTS                       = "<Agents>";
        protected static string OPTION_STORE_MONTHS                 = "<StoreM>";
        protected static string OPTION_SAVE_TODB                    = "<SaveToDB>";

        protected static string OPTION_COLLECT_GP                   = "<GroupPolicies>";
        protected static string OPTION_COLLECT_EC                   = "<EventContent>";

        protected static string OPTION_USER_NAME                    = "<UserName>";
        protected static string OPTION_USER_PASSWORD                = "<UserPassword>";

        protected static string OPTION_USE_AUTHENTIFICATION         = "<UseAuthentification>";
        protected static string OPTION_USE_SSL                      = "<UseSSL>";
        protected static string OPTION_USE_SSL_IMPLICED             = "<UseSSLimplied>";

        protected static string OPTION_REPORTING_TIME               = "<MLTime>";

        protected static string OPTION_COLLECT_CONFIGURATION        = "<S>";
        protected static string OPTION_COLLECT_SCHEMA               = "<X>";
        protected static string OPTION_SCOM_INTEGRATION_ADCR        = "<SCOMIntegrationADCR>";

        #endregion

        /// <summary>
        /// GetSavePath appends this directly to the repository StoreDataPath, with no separator
        /// added between them.
        /// </summary>
        private static readonly string ARG_CHANGEREPORTER_CONFIG_KEY = ADCRConfigurator.ARG_CHANGEREPORTER_DATA_FILE_NAME;

        public string CreateTaskScheduleCommandLine(IChangeReporterProviderClientProxy clientProxy, string strTaskParameters)
        {
            string strOptions = string.Empty;

            // A null strTaskParameters throws here; an empty one builds a fresh string, and any
            // other text is edited in place.
            if (strTaskParameters.Length != 0)
                strOptions = UpdateTaskScheduleCommandLine(clientProxy, strTaskParameters);
            else
                strOptions = CreateTaskScheduleCommandLine(clientProxy);

            return strOptions;
        }

        private string UpdateTaskScheduleCommandLine(IChangeReporterProviderClientProxy clientProxy, string strTaskParameters)
        {
            string strOptions = strTaskParameters;

            // The proxy's configurator must be a ChangeReporterConfigurator, because 'as' yields
            // null for any other type and the first Configuration access below then throws.
            ChangeReporterConfigurator.ChangeReporterConfigurator crConfigurator = clientProxy.ChangeReporterConfigurator as ChangeReporterConfigurator.ChangeReporterConfigurator;            
            // Loaded from the proxy's provider configuration, this supplies the recipients,
            // UseAgents, ReportingTime and the collection flags, while crConfigurator supplies the
            // SMTP, repository and SQL settings.
            ADCRConfigurator configurator = new ADCRConfigurator();
            configurator.Load(clientProxy.ProviderConfiguration);

            // Each call takes the previous call's result, so any switch missing from the incoming
            // text is appended at the end in the order of these calls. <PolicyAdmins> is not among
            // them, so whatever value it already has is kept.
            strOptions = UpdateSwitchValue<string>(crConfigurator, strOptions, OPTION_DOMAIN_NAME, Shared_Methods.ConvertEncodedManObjNameToNormal(clientProxy.ManagedObjectName));

            strOptions = UpdateSwitchValue<string>(crConfigurator, strOptions, OPTION_SMTP_SRV, crConfigurator.Configuration.Settings.SMTPSettings.ServerName);
            strOptions = UpdateSwitchValue<int>(crConfigurator, strOptions, OPTION_SMTP_SRV_PORT, crConfigurator.Configuration.Settings.SMTPSettings.Port);
            strOptions = UpdateSwitchValue<string>(crConfigurator, strOptions, OPTION_SMTP_SRV_USER, crConfigurator.Configuration.Settings.SMTPSettings.FromAddress);
            // <SmtpSrvPass> is always cleared to an empty value; the SMTP password is written only
            // into <UserPassword>, and only in encrypted form.
            strOptions = UpdateSwitchValue<string>(crConfigurator, strOptions, OPTION_SMTP_SRV_PASS, string.Empty);
            strOptions = UpdateSwitchValue<string>(crConfigurator, strOptions, OPTION_ADMINS, GetEmailsList(configurator));

            strOptions = UpdateSwitchValue<string>(crConfigurator, strOptions, OPTION_SAVE_PATH, GetSavePath(crConfigurator));
            strOptions = UpdateSwitchValue<bool>(crConfigurator, strOptions, OPTION_STORE_ON, crConfigurator.Configuration.Settings.RepositorySettings.LongTermArchivingPeriodEnabled);
            strOptions = UpdateSwitchValue<int>(crConfigurator, strOptions, OPTION_STORE_MONTHS, crConfigurator.Configuration.Settings.RepositorySettings.LongTermArchivingPeriod);
            // Unlike the fresh build, which writes a fixed false, <SaveToDB> here follows
            // SQLReportingEnabled.
            strOptions = UpdateSwitchValue<bool>(crConfigurator, strOptions, OPTION_SAVE_TODB, crConfigurator.Configuration.Settings.SQLReportingSettings.SQLReportingEnabled);
            strOptions = UpdateSwitchValue<bool>(crConfigurator, strOptions, OPTION_AGENTS, configurator.Configuration.UseAgents);
            
            strOptions = UpdateSwitchValue<string>(crConfigurator, strOptions, OPTION_USER_NAME, crConfigurator.Configuration.Settings.SMTPSettings.UserName);
            strOptions = UpdateSwitchValue<bool>(crConfigurator, strOptions, OPTION_USE_AUTHENTIFICATION, crConfigurator.Configuration.Settings.SMTPSettings.UseSmtpAuthChecked);
            strOptions = UpdateSwitchValue<string>(crConfigurator, strOptions, OPTION_USER_PASSWORD, EllaVanEncription.Encrypt(crConfigurator.Configuration.Settings.SMTPSettings.FIPSUnencryptedUserPassword));

            strOptions = UpdateSwitchValue<bool>(crConfigurator, strOptions, OPTION_USE_SSL, crConfigurator.Configuration.Settings.SMTPSettings.UseSSL);
            strOptions = UpdateSwitchValue<bool>(crConfigurator, strOptions, OPTION_USE_SSL_IMPLICED, crConfigurator.Configuration.Settings.SMTPSettings.UseSSLImpliced);

            // A double is rendered by string.Format with the current culture, so its decimal
            // separator follows the machine's locale.
            strOptions = UpdateSwitchValue<double>(crConfigurator, strOptions, OPTION_REPORTING_TIME, configurator.Configuration.ReportingTime);

            strOptions = UpdateSwitchValue<bool>(crConfigurator, strOptions, OPTION_COLLECT_CONFIGURATION, configurator.Configuration.bCollectConfiguration);
            strOptions = UpdateSwitchValue<bool>(crConfigurator, strOptions, OPTION_COLLECT_SCHEMA, configurator.Configuration.bCollectSchema);

            strOptions = UpdateSwitchValue<bool>(crConfigurator, strOptions, OPTION_SCOM_INTEGRATION_ADCR, configurator.Configuration.bSCOMIntegrationADCR);

            return strOptions;

        }

        private string GetSavePath(ChangeReporterConfigurator.ChangeReporterConfigurator bufferParser)
        {
            // UrlEncode turns spaces into '+' and quotes into %22, so the quoted path holds
            // neither. The returned value still begins with a space and has another one before the
            // quote, giving '-<SavePath>= -StorageFilePath "..."' in the output.
            string FORMAT_STRING = " -StorageFilePath \"{0}\"";

            return string.Format(FORMAT_STRING, System.Web.HttpUtility.UrlEncode(bufferParser.Configuration.Settings.RepositorySettings.StoreDataPath + ARG_CHANGEREPORTER_CONFIG_KEY));
        }

        /// <summary>
        /// Update option value in command line string
        /// </summary>
        /// <typeparam name="T">Option value type</typeparam>
        /// <param name="strip">Command line string</param>
        /// <param name="strOption">Option name</param>
        /// <param name="val">Option value</param>
        /// <returns>Command line string</returns>
        private string UpdateSwitchValue<T>(ChangeReporterConfigurator.ChangeReporterConfigurator bufferParser, string strip, string strOption, T val)
        {
            string strUpdated = string.Empty;
            // The switch is located by its ' -<Name>' prefix alone, and only the first occurrence
            // in the string is edited.
            string strFormatOption = string.Format(" -{0}", strOption);
            int index = strip.IndexOf(strFormatOption);

            // When the switch is absent, it is appended with its value at the very end, e.g. '
            // -<StoreM>=6'.
            if (index == -1)
            {
                strFormatOption = string.Format(" -{0}={1}", strOption, val);
                strUpdated = strip.Insert(strip.Length, strFormatOption);
                return strUpdated;
            }

            // The old value runs from just after the name up to the next space, so any value is
            // taken to end at its first space.
            int nextSpaceIndex = strip.IndexOf(SPACE, index + strFormatOption.Length);

            if (nextSpaceIndex == -1)
            {
                // With no space after it, the switch must be last. That holds only when the
                // string's final '=' sits right after the name, and the value then runs to the
                // end. A trailing ' -<StoreM>=a=b' has its last '=' inside the value and throws
                // ArgumentException.
                int lastEqualIndex = strip.LastIndexOf(EQUAL);
                if (lastEqualIndex == index + strFormatOption.Length)
                {
                    nextSpaceIndex = strip.Length;
                }
                else
                {
                    throw new ArgumentException();
                }
            }


            // This is the length of the old '=value' segment, from the end of the name to the
            // boundary found above; it is 1 when the value is empty and a space follows the '='.
            int nextSpaceIndexRelate = nextSpaceIndex - (index + strFormatOption.Length);
            if (nextSpaceIndexRelate < 0)
                throw new ArgumentException();

            // The old segment is removed and the new one inserted at the same position. For '
            // -<SmtpSrvPort>=25 -<UseSSL>=False' with val 587, the name ends at 15 and the space
            // is at 18. Remove(15, 3) drops '=25', and the insert yields ' -<SmtpSrvPort>=587
            // -<UseSSL>=False'.
            strUpdated = strip.Remove(index + strFormatOption.Length, nextSpaceIndexRelate);

            // Values are rendered by string.Format, so bools appear as True or False.
            string strParam = string.Format("={0}", val);

            strUpdated = strUpdated.Insert(index + strFormatOption.Length, strParam);

            return strUpdated;
        }


        /// <summary>
        /// Create command line statement
        /// </summary>
        /// <param name="clientProxy">Provider client proxy</param>
        /// <returns>Command line string </returns>
        private string CreateTaskScheduleCommandLine(IChangeReporterProviderClientProxy clientProxy)
        {
            string strOptions = string.Empty;
            // This stays empty, so <SmtpSrvPass> renders as '-<SmtpSrvPass>= ' with nothing after
            // the '='.
            string sSmtpPassword = string.Empty;

            // This has the same precondition as the update path: a configurator of any other type
            // makes this null, and the accesses below then throw.
            ChangeReporterConfigurator.ChangeReporterConfigurator crConfigurator = clientProxy.ChangeReporterConfigurator as ChangeReporterConfigurator.ChangeReporterConfigurator;
                        
            ADCRConfigurator configurator = new ADCRConfigurator();
            configurator.Load(clientProxy.ProviderConfiguration);

            string sAdmins = GetEmailsList(configurator);
            // <PolicyAdmins> is written empty here. An empty value followed by the template's
            // space can still be rewritten by UpdateSwitchValue, which then removes just the '='.
            string sPolAdmins = string.Empty;

            // This holds 21 "-{n}={n+1} " pairs with indices 0 to 41, and each pair ends with a
            // space, the last one too. The string starts with a space. If sTaskParam supplies
            // fewer than 42 items, string.Format throws FormatException.
            string TASK_COMMAND_LINE = " -{0}={1} " +
                                   "-{2}={3} " +
                                   "-{4}={5} " +
                                   "-{6}={7} " +
                                   "-{8}={9} " +
                                   "-{10}={11} " +
                                   "-{12}={13} " +
                                   "-{14}={15} " +
                                   "-{16}={17} " +
                                   "-{18}={19} " +
                                   "-{20}={21} " +
                                   "-{22}={23} " +
                                   "-{24}={25} " +
                                   "-{26}={27} " +
                                   "-{28}={29} " +
                                   "-{30}={31} " +
                                   "-{32}={33} " +
                                   "-{34}={35} " +
                                   "-{36}={37} " +
                                   "-{38}={39} " +
                                   "-{40}={41} ";

            // Items alternate name, value, so option names fill the even indices and their values
            // the following odd ones. This order fixes the switch order in the output, and the
            // count must stay 42 to match the template. <SaveToDB> always gets false on this path.
            object[] sTaskParam = new object[]{OPTION_DOMAIN_NAME,
                                               Shared_Methods.ConvertEncodedManObjNameToNormal(clientProxy.ManagedObjectName),
                                               OPTION_SMTP_SRV,
                                               crConfigurator.Configuration.Settings.SMTPSettings.ServerName,
                                               OPTION_SMTP_SRV_PORT,
                                               crConfigurator.Configuration.Settings.SMTPSettings.Port,
                                               OPTION_SMTP_SRV_USER,
                                               crConfigurator.Configuration.Settings.SMTPSettings.FromAddress,
                                               OPTION_SMTP_SRV_PASS,
                                               sSmtpPassword,
                                               OPTION_ADMINS,
                                               sAdmins,
                                               OPTION_POLICY_ADMINS,
                                               sPolAdmins,
                                               OPTION_SAVE_PATH,
                                               GetSavePath(crConfigurator),
                                               OPTION_STORE_ON,
                                               crConfigurator.Configuration.Settings.RepositorySettings.LongTermArchivingPeriodEnabled,
                                               OPTION_STORE_MONTHS,
                                               crConfigurator.Configuration.Settings.RepositorySettings.LongTermArchivingPeriod,
                                               OPTION_SAVE_TODB,
                                               false,
                                               OPTION_AGENTS,
                                               configurator.Configuration.UseAgents,
                                               OPTION_USER_NAME,
                                               crConfigurator.Configuration.Settings.SMTPSettings.UserName,
                                               OPTION_USE_AUTHENTIFICATION,
                                               crConfigurator.Configuration.Settings.SMTPSettings.UseSmtpAuthChecked,
                                               OPTION_USER_PASSWORD,
                                               EllaVanEncription.Encrypt(crConfigurator.Configuration.Settings.SMTPSettings.FIPSUnencryptedUserPassword),
                                               OPTION_USE_SSL,
                                               crConfigurator.Configuration.Settings.SMTPSettings.UseSSL,
                                               OPTION_USE_SSL_IMPLICED,
                                               crConfigurator.Configuration.Settings.SMTPSettings.UseSSLImpliced,
                                               OPTION_REPORTING_TIME,
                                               configurator.Configuration.ReportingTime,
                                               OPTION_COLLECT_CONFIGURATION,
                                               configurator.Configuration.bCollectConfiguration,
                                               OPTION_COLLECT_SCHEMA,
                                               configurator.Configuration.bCollectSchema,
                                               OPTION_SCOM_INTEGRATION_ADCR,
                                               configurator.Configuration.bSCOMIntegrationADCR
            };

            // The array is passed as the params argument list, so the result starts with '
            // -<DomainName>=' followed by the converted managed object name and a space, and ends
            // with the template's trailing space after <SCOMIntegrationADCR>.
            strOptions = string.Format(TASK_COMMAND_LINE, sTaskParam);


            return strOptions;
        }

        private string GetEmailsList(ADCRConfigurator bufferParser)
        {
            // The configured MailAddresses and ';' are passed to MailListToString, and the result
            // becomes the <Admin> value in both paths.
            return MailRecipientsProvider.MailListToString(bufferParser.Configuration.MailAddresses, SEPARATOR);

        }


    }
}
