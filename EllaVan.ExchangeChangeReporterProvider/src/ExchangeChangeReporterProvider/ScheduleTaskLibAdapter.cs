/*
 * Builds the argument string for a scheduled reporting task as space-separated -option=value
 * pairs, taking values from the shared change reporter configuration and from an Exchange provider
 * configuration loaded from the client proxy. ScheduleTaskAdapter hands the whole job to
 * TaskInfoSettingsManager with an ECRTaskInfoMapper, while ScheduleTaskCommandLineCreator does the
 * work itself. Its entry point either formats a fresh line from a fixed template or rewrites the
 * values of an existing line, one option at a time. Both paths share the option-name constants and
 * the helpers that format the store path and the recipient list.
 */
using System;
using System.Collections.Generic;
using EllaVan.ChangeReporterProviderInterfaces;
using ProviderConfigFileLib;
using EllaVan.ChangeReporterConfigurator;

namespace EllaVan.ExchangeChangeReporterProvider
{
    public class ScheduleTaskAdapter : IScheduleTaskCommandLineCreator
    {
        public string CreateTaskScheduleCommandLine(IChangeReporterProviderClientProxy clientProxy, string strTaskParameters)
        {
            // A new manager is made on each call, and the proxy and parameter text are passed to
            // it unchanged.
            TaskInfoSettingsManager taskSettingsManager = new TaskInfoSettingsManager();
            
            return taskSettingsManager.CreateTaskScheduleCommandLine(new ECRTaskInfoMapper(), clientProxy, strTaskParameters);
        }
    }

    /// <summary>
    /// Keeps no instance state: every call reads its settings from the proxy again.
    /// </summary>
    public class ScheduleTaskCommandLineCreator : IScheduleTaskCommandLineCreator
    {
		/// <summary>
		/// EQUAL and SPACE drive parsing in ReplaceOptionValue. A value starts after its option's =
		/// and ends at the next space, so values written here must contain no spaces.
		/// </summary>
		protected static string EQUAL = "=";
		protected static string SPACE = " ";
		protected static string SEPARATOR = ";";
		/// <summary>
		/// Options are searched with their trailing =, so searching for "-smtp=" does not match
		/// "-smtpport=" or "-smtpuser=".
		/// </summary>
		protected static string OPTION_DOMAIN_NAME = "-domain";
		protected static string OPTION_SMTP_SRV = "-smtp";
		protected static string OPTION_SMTP_SRV_PORT = "-smtpport";
		protected static string OPTION_SMTP_SRV_USER = "-smtpuser";
		protected static string OPTION_SMTP_SRV_PASS = "-smtppass";
		protected static string OPTION_SMTP_NOTIFY_ADMIND = "-notify";
		protected static string OPTION_ADMINS = "-admins";
		protected static string OPTION_POLICY_ADMINS = "-poladmins";
		protected static string OPTION_EXCHANGE_ADMINS = "-exadmins";
		protected static string OPTION_SAVE_PATH = "-path";
		protected static string OPTION_STORE_ON = "-storing";
		protected static string OPTION_AGENTS = "-useagents";
		protected static string OPTION_STORE_MONTHS = "-keepstored";
		protected static string OPTION_SAVE_TODB = "-storedb";
		protected static string OPTION_COLLECT_GP = "-gc";
		protected static string OPTION_COLLECT_EX = "-ex";
		protected static string OPTION_USER_NAME = "-username";
		protected static string OPTION_USER_PASSWORD = "-password";
		protected static string OPTION_USE_AUTHENTIFICATION = "-useauthentification";
		protected static string OPTION_USE_SSL = "-usessl";
		protected static string OPTION_USE_SSL_IMPLICED = "-usesslimplicit";
		protected static string OPTION_SCOM_INTEGRATION_ECR = "-scom";
        protected static string OPTION_EXCHANGE_2010_ADMINISTRATOR_LOGGING = "-exadminlogging";
        protected static string OPTION_EXCHANGE_2010_USERNAME = "-exadminusername";
        protected static string OPTION_EXCHANGE_2010_USER_PASSWORD = "-exadminpassword";

        /// <summary>
        /// GetStoreDataPath appends this directly to the repository store path and adds no
        /// separator.
        /// </summary>
        private static readonly string BACKUP_FOLDER_NAME = "ExchangeDBArchives";

        public string CreateTaskScheduleCommandLine(IChangeReporterProviderClientProxy clientProxy, string strTaskParameters)
		{
			string strResult = string.Empty;

			// An empty string selects building a full line from the template. Any other text is
			// treated as an existing line whose values are rewritten.
			if (strTaskParameters.Length > 0)
			{
				strResult = EditsExistingTaskCommandLine(clientProxy, strTaskParameters);
			}
			else
			{
				strResult = CreateNewTaskCommandLine(clientProxy);
			}

			return strResult;
		}

		private string EditsExistingTaskCommandLine(IChangeReporterProviderClientProxy clientProxy, string taskCommandLine)
		{
			string strResult = taskCommandLine;

			// The cast requires the proxy's configurator to be the concrete
			// ChangeReporterConfigurator; any other type throws InvalidCastException.
			ChangeReporterConfigurator.ChangeReporterConfigurator changeReporterConfigurator =
										(ChangeReporterConfigurator.ChangeReporterConfigurator)clientProxy.ChangeReporterConfigurator;
			EXCRConfigurator ecrConfigurator = new EXCRConfigurator();
			// The recipient list, the provider-enabled flag and the SCOM flag come from this
			// provider configuration, so it must be loaded before the options below read it.
			ecrConfigurator.Load(clientProxy.ProviderConfiguration);

			// Each call takes the previous result and returns a new string, and an option missing
			// from the line is appended at its end. -admins, -poladmins, -useagents and -gc are
			// not touched here and keep whatever the line already held.
			strResult = ReplaceOptionValue(changeReporterConfigurator, strResult, OPTION_DOMAIN_NAME,
									sessioninterfaces.Shared_Methods.ConvertEncodedManObjNameToNormal(clientProxy.ManagedObjectName));
			strResult = ReplaceOptionValue(changeReporterConfigurator, strResult, OPTION_SMTP_SRV,
									changeReporterConfigurator.Configuration.Settings.SMTPSettings.ServerName);
			strResult = ReplaceOptionValue(changeReporterConfigurator, strResult, OPTION_SMTP_SRV_PORT,
									changeReporterConfigurator.Configuration.Settings.SMTPSettings.Port);
			strResult = ReplaceOptionValue(changeReporterConfigurator, strResult, OPTION_SMTP_SRV_USER,
									changeReporterConfigurator.Configuration.Settings.SMTPSettings.FromAddress);
			// -smtppass is always cleared, while -password below carries the encrypted SMTP user
			// password.
			strResult = ReplaceOptionValue(changeReporterConfigurator, strResult, OPTION_SMTP_SRV_PASS,
									string.Empty);
			strResult = ReplaceOptionValue(changeReporterConfigurator, strResult, OPTION_EXCHANGE_ADMINS,
									GetAdminsList(ecrConfigurator));
			strResult = ReplaceOptionValue(changeReporterConfigurator, strResult, OPTION_SAVE_PATH,
									GetStoreDataPath(changeReporterConfigurator));
			strResult = ReplaceOptionValue(changeReporterConfigurator, strResult, OPTION_STORE_ON,
									changeReporterConfigurator.Configuration.Settings.RepositorySettings.LongTermArchivingPeriodEnabled);
			strResult = ReplaceOptionValue(changeReporterConfigurator, strResult, OPTION_STORE_MONTHS,
									changeReporterConfigurator.Configuration.Settings.RepositorySettings.LongTermArchivingPeriod);
			// A fresh line always writes false for -storedb, but an edit takes it from the SQL
			// reporting setting.
			strResult = ReplaceOptionValue(changeReporterConfigurator, strResult, OPTION_SAVE_TODB,
									changeReporterConfigurator.Configuration.Settings.SQLReportingSettings.SQLReportingEnabled);
			strResult = ReplaceOptionValue(changeReporterConfigurator, strResult, OPTION_COLLECT_EX,
									ecrConfigurator.Configuration.EnableProvider);
			strResult = ReplaceOptionValue(changeReporterConfigurator, strResult, OPTION_USER_NAME,
									changeReporterConfigurator.Configuration.Settings.SMTPSettings.UserName);
			strResult = ReplaceOptionValue(changeReporterConfigurator, strResult, OPTION_USE_AUTHENTIFICATION,
									changeReporterConfigurator.Configuration.Settings.SMTPSettings.UseSmtpAuthChecked);
			strResult = ReplaceOptionValue(changeReporterConfigurator, strResult, OPTION_USER_PASSWORD,
									sessioninterfaces.EllaVanEncription.Encrypt(changeReporterConfigurator.Configuration.Settings.SMTPSettings.FIPSUnencryptedUserPassword));
			strResult = ReplaceOptionValue(changeReporterConfigurator, strResult, OPTION_USE_SSL,
										changeReporterConfigurator.Configuration.Settings.SMTPSettings.UseSSL);
			strResult = ReplaceOptionValue(changeReporterConfigurator, strResult, OPTION_USE_SSL_IMPLICED,
										changeReporterConfigurator.Configuration.Settings.SMTPSettings.UseSSLImpliced);
            strResult = ReplaceOptionValue(changeReporterConfigurator, strResult, OPTION_SCOM_INTEGRATION_ECR,
                                        ecrConfigurator.Configuration.bSCOMIntegrationECR);

            return strResult;
		}

        /// <summary>
        /// Finds "name=" and replaces the text after it, up to the next space or the end of the
        /// line, with value formatted through {0}. Booleans therefore become True or False and null
        /// becomes empty. Example: for -smtp in "-domain=a -smtp=b", the option is at 10 and its
        /// value starts at 16. No space follows, and the last = is at 15, so the end is 17 and "b"
        /// is replaced.
        /// </summary>
        private string ReplaceOptionValue<T>(ChangeReporterConfigurator.ChangeReporterConfigurator creConfigurator,
                                             string taskCommandLine, string optionName, T value)
        {
            string optionFullValue = string.Empty;

            string searchOption = string.Format("{0}=", optionName);

            int optionPosition = taskCommandLine.IndexOf(searchOption);

            // When the option is absent, a space and name=value are added after everything else on
            // the line.
            if (optionPosition == -1)
            {
                optionFullValue = string.Format("{0}{1}={2}", SPACE, optionName, value);
                return taskCommandLine.Insert(taskCommandLine.Length, optionFullValue);
            }

            // Option names contain no spaces, so the first space after the option start marks the
            // end of this value.
            int valueEndPosition = taskCommandLine.IndexOf(SPACE, optionPosition);

            if (valueEndPosition == -1)
            {
                // No space left means this option is the last one. That is accepted only if the
                // last = in the whole line is this option's own =. If the value itself contains =,
                // an ArgumentException is thrown.
                int lastEqualPosition = taskCommandLine.LastIndexOf(EQUAL);
                if (lastEqualPosition == (optionPosition + searchOption.Length - 1))
                {
                    valueEndPosition = taskCommandLine.Length;
                }
                else
                {
                    throw new ArgumentException();
                }
            }

            int valueLength = valueEndPosition - (optionPosition + searchOption.Length);

            // A zero length is allowed: it is an empty value followed by a space, and the new text
            // is simply inserted.
            if (valueLength < 0)
            {
                throw new ArgumentException();
            }

            // Remove and Insert use the same index, so the new value lands exactly where the old
            // one began and the text around it is kept.
            optionFullValue = taskCommandLine.Remove(optionPosition + searchOption.Length, valueLength);
            string valueText = string.Format("{0}", value);
            optionFullValue = optionFullValue.Insert(optionPosition + searchOption.Length, valueText);
            return optionFullValue;
        }

		private string CreateNewTaskCommandLine(IChangeReporterProviderClientProxy clientProxy)
		{
			string strResult = string.Empty;
            string smtppassword = string.Empty;  
			
			ChangeReporterConfigurator.ChangeReporterConfigurator changeReporterConfigurator =
					(ChangeReporterConfigurator.ChangeReporterConfigurator)clientProxy.ChangeReporterConfigurator;
			EXCRConfigurator ecrConfigurator = new EXCRConfigurator();
			ecrConfigurator.Load(clientProxy.ProviderConfiguration);

			string policyAdministratorsAccount = string.Empty;
			string reportReceiversAccount = string.Empty;
			string exchangeAuditoAccounts = GetAdminsList(ecrConfigurator);

			// There are 42 placeholders, one for each slot of cmdParams. Even slots hold option
			// names and odd slots hold their values, written as name=value pairs joined by single
			// spaces. If the counts differ, string.Format throws FormatException.
			const string cmdtemplate = @"{0}={1} {2}={3} {4}={5} {6}={7} {8}={9} {10}={11} {12}={13} {14}="
									 + @"{15} {16}={17} {18}={19} {20}={21} {22}={23} {24}={25} {26}={27} {28}={29} {30}={31} {32}={33} {34}="
									 + @"{35} {36}={37} {38}={39} {40}={41}";
            object[] cmdParams = new object[42];
		
			cmdParams[0] = OPTION_DOMAIN_NAME;
			cmdParams[1] = sessioninterfaces.Shared_Methods.ConvertEncodedManObjNameToNormal(clientProxy.ManagedObjectName);
			cmdParams[2] = OPTION_SMTP_SRV;
			cmdParams[3] = changeReporterConfigurator.Configuration.Settings.SMTPSettings.ServerName;
			cmdParams[4] = OPTION_SMTP_SRV_PORT;
			cmdParams[5] = changeReporterConfigurator.Configuration.Settings.SMTPSettings.Port;
			cmdParams[6] = OPTION_SMTP_SRV_USER;
			cmdParams[7] = changeReporterConfigurator.Configuration.Settings.SMTPSettings.FromAddress;
			cmdParams[8] = OPTION_SMTP_SRV_PASS;
			// These stay empty, so their options are written with no value.
			cmdParams[9] = smtppassword;
			// -admins and -poladmins are also written empty, and a later edit leaves them as they
			// are.
			cmdParams[10] = OPTION_ADMINS;
			cmdParams[11] = reportReceiversAccount;
			cmdParams[12] = OPTION_POLICY_ADMINS;
			cmdParams[13] = policyAdministratorsAccount;
			cmdParams[14] = OPTION_EXCHANGE_ADMINS;
			cmdParams[15] = exchangeAuditoAccounts;
			cmdParams[16] = OPTION_SAVE_PATH;
			cmdParams[17] = GetStoreDataPath(changeReporterConfigurator);
			cmdParams[18] = OPTION_STORE_ON;
			cmdParams[19] = changeReporterConfigurator.Configuration.Settings.RepositorySettings.LongTermArchivingPeriodEnabled;
			cmdParams[20] = OPTION_STORE_MONTHS;
			cmdParams[21] = changeReporterConfigurator.Configuration.Settings.RepositorySettings.LongTermArchivingPeriod;
			cmdParams[22] = OPTION_SAVE_TODB;
			// -storedb and -gc are always false in a new line. -useagents, at index 25, is written
			// only here.
			cmdParams[23] = false;
			cmdParams[24] = OPTION_AGENTS;
			cmdParams[25] = ecrConfigurator.Configuration.UseAgents;
			cmdParams[26] = OPTION_COLLECT_GP;
			cmdParams[27] = false;
			cmdParams[28] = OPTION_COLLECT_EX;
			cmdParams[29] = ecrConfigurator.Configuration.EnableProvider;
			cmdParams[30] = OPTION_USER_NAME;
			cmdParams[31] = changeReporterConfigurator.Configuration.Settings.SMTPSettings.UserName;
			cmdParams[32] = OPTION_USE_AUTHENTIFICATION;
			cmdParams[33] = changeReporterConfigurator.Configuration.Settings.SMTPSettings.UseSmtpAuthChecked;
			cmdParams[34] = OPTION_USER_PASSWORD;
			// The SMTP user password is encrypted with EllaVanEncription.Encrypt before it goes on
			// the line, the same as in the edit path.
			cmdParams[35] = sessioninterfaces.EllaVanEncription.Encrypt(changeReporterConfigurator.Configuration.Settings.SMTPSettings.FIPSUnencryptedUserPassword);
			cmdParams[36] = OPTION_USE_SSL;
			cmdParams[37] = changeReporterConfigurator.Configuration.Settings.SMTPSettings.UseSSL;
			cmdParams[38] = OPTION_USE_SSL_IMPLICED;
			cmdParams[39] = changeReporterConfigurator.Configuration.Settings.SMTPSettings.UseSSLImpliced;
            cmdParams[40] = OPTION_SCOM_INTEGRATION_ECR;
            cmdParams[41] = ecrConfigurator.Configuration.bSCOMIntegrationECR;

			// Values are formatted with the current culture. For example, port 25 and UseSSL true
			// give "-smtpport=25" and "-usessl=True".
			strResult = string.Format(cmdtemplate, cmdParams);

			return strResult;
        }
	
		private string GetStoreDataPath(ChangeReporterConfigurator.ChangeReporterConfigurator changeReporterConfigurator)
		{
			// The combined path is URL-encoded and then wrapped in double quotes. For a store path
			// ending in "\Data\", the path becomes "...\Data\ExchangeDBArchives". UrlEncode turns
			// its colon and backslashes into percent escapes and any space into +, which leaves no
			// space to end the value early in ReplaceOptionValue.
			string cmdline = "\"{0}\"";

            return string.Format(cmdline, System.Web.HttpUtility.UrlEncode(changeReporterConfigurator.Configuration.Settings.RepositorySettings.StoreDataPath + BACKUP_FOLDER_NAME));
        }

		private string GetAdminsList(EXCRConfigurator exConfigurator)
		{
            // MailRecipientsProvider.MailListToString joins the provider's mail addresses with
            // SEPARATOR, giving the single token written for -exadmins.
            return MailRecipientsProvider.MailListToString(exConfigurator.Configuration.MailAddresses, SEPARATOR);
		}
	}
}
