/*
 * Builds the command line a scheduled task uses to run an external scheduler executable for one
 * managed object. Before returning it, the command line builder writes that object's settings to
 * its TaskInfo record. SaveELMParameters loads the TaskInfo by managed object name. It copies SMTP
 * and repository settings from the proxy's change reporter configuration. It then takes the
 * checked mail addresses, the agent flag and the daily report time from the provider
 * configuration. Last, it adds the shared objects filtered by the provider type's supported
 * platforms and saves the record.
 */
using System;
using System.Collections.Generic;
using EllaVan.ChangeReporterConfigurator;
using EllaVan.ChangeReporterProviderInterfaces;
using ELMLib;
using sessioninterfaces.ComputerCollectionTypes;
using EllaVan.ComputerCollectionCRProviderType;

namespace EllaVan.ELMChangeReporterProvider
{
    public class ScheduleTaskCommandLineCreator : IScheduleTaskCommandLineCreator
    {
        /// <summary>
        /// When PROGRAMFILES(X86) is unset, as on 32-bit Windows, PROGRAMFILES is used instead.
        /// </summary>
        static string _pathToScheduler = string.Concat(
            Environment.GetEnvironmentVariable("PROGRAMFILES(X86)") ?? Environment.GetEnvironmentVariable("PROGRAMFILES"),
            @"\Autobuilder\Event Log\AutomationSupport\ELMScheduleTask.exe");

        public string CreateTaskScheduleCommandLine(IChangeReporterProviderClientProxy clientProxy, string strTaskParameters)
        {
            // Saving first means the TaskInfo stored under the managed object name passed as the
            // argument holds the current settings by the time the command line is returned.
            SaveELMParameters(clientProxy);

            // The scheduler path and the managed object name are quoted, because either may contain
            // spaces. The managed object name follows the path as the argument.
            return string.Format("\"{0}\" \"{1}\"",
                _pathToScheduler,
                clientProxy.ManagedObjectName);
        }

        public static void SaveELMParameters(IChangeReporterProviderClientProxy clientProxy)
        {
            TaskInfo taskInfo = TaskInfo.Load(clientProxy.ManagedObjectName);

            // The casts here and below assume the proxy carries these concrete types; any other
            // implementation throws InvalidCastException at that cast.
            ChangeReporterConfigurator.ChangeReporterConfigurator reporter =
                (ChangeReporterConfigurator.ChangeReporterConfigurator)clientProxy.ChangeReporterConfigurator;

            taskInfo.SmtpSettings.From = reporter.Configuration.Settings.SMTPSettings.FromAddress;
            taskInfo.SmtpSettings.Port = reporter.Configuration.Settings.SMTPSettings.Port;
            taskInfo.SmtpSettings.Server = reporter.Configuration.Settings.SMTPSettings.ServerName;
            taskInfo.SmtpSettings.Login = reporter.Configuration.Settings.SMTPSettings.UserName;
            taskInfo.SmtpSettings.Password = reporter.Configuration.Settings.SMTPSettings.FIPSUnencryptedUserPassword;
            taskInfo.SmtpSettings.UseAuthentication = reporter.Configuration.Settings.SMTPSettings.UseSmtpAuthChecked;
            
            taskInfo.SmtpSettings.UseSSL = reporter.Configuration.Settings.SMTPSettings.UseSSL;
            taskInfo.SmtpSettings.UseSSLImplicit = reporter.Configuration.Settings.SMTPSettings.UseSSLImpliced;

            taskInfo.UseLongArchiving = reporter.Configuration.Settings.RepositorySettings.LongTermArchivingPeriodEnabled;
            taskInfo.LongArchivingPeriod = reporter.Configuration.Settings.RepositorySettings.LongTermArchivingPeriod;
            taskInfo.CommonRepositoryPath = reporter.Configuration.Settings.RepositorySettings.StoreDataPath;

            ELMConfigurator configurator = new ELMConfigurator();
            configurator.Load(clientProxy.ProviderConfiguration);

            taskInfo.SmtpSettings.Emails = MailAddressesToMails(configurator);
            taskInfo.UseAgents = configurator.Configuration.UseAgents;

            DateTime dailyReportTime = configurator.Configuration.MergingTime;
            // Only the clock part of MergingTime is kept: a value reading 18:30 gives a
            // DailyReportTime of 18:30:00, whatever its date part.
            taskInfo.DailyReportTime = dailyReportTime.TimeOfDay;

            ManagedObject managedObject = (ManagedObject)((IChangeReporterProviderClientProxy2)clientProxy).ManagedObject;
            ComputerCollectionConfigurator objectsConfigurator = new ComputerCollectionConfigurator();
            objectsConfigurator.Load(managedObject.SharedProviderConfiguration);

            // The chain of casts reaches the provider type's supported platforms, and the filter
            // built from them produces the list that replaces SharedObjectList.
            IEnumerable<Platform> supPlatforms = ((ISupportedPlatforms)
                ((IChangeReporterProviderInterfaces2)((ProviderReference)clientProxy).ProviderInterfaces).ProviderType).SupportedPlatforms;
            taskInfo.SharedObjectList = new SharedObjectFilter(supPlatforms).FilterSupportedSharedObjects(objectsConfigurator.Configuration.DiscoverySharedObjects);

            // Save is the last step, so an exception thrown in any step above skips it.
            taskInfo.Save();
        }

        /// <summary>
        /// Returns only the addresses with Checked set, in list order and with duplicates kept; an
        /// empty or all-unchecked list yields an empty list.
        /// </summary>
        private static List<string> MailAddressesToMails(ELMConfigurator config)
        {
            List<MailAddress> addresses = config.Configuration.MailAddresses;
            List<string> result = new List<string>(addresses.Count);

            foreach (MailAddress address in addresses)
            {
                if(address.Checked)
                    result.Add(address.Mail);
            }

            return result;
        }
    }
}
