/*
 * Prepares the scheduled change-collection task for a managed object.
 * CreateTaskScheduleCommandLine builds the task's command line from a looked-up format, the
 * profile option and the object's name. SaveSCCRParameters loads the task info stored under that
 * name, or starts a new one. It then overwrites it with SMTP, archiving and SQL settings from the
 * change reporter configurator and with recipients and audit options from the provider
 * configuration currently on the proxy. Discovered computers come from the computer-collection
 * provider reference, and the result is saved under the same name.
 */
using System;
using System.Collections.Generic;

using SCMLib;
using sessioninterfaces.ComputerCollectionTypes;
using SCMLib.TaskInfo.Version2;
using SCMLib.TaskInfo;
using EllaVan.ChangeReporterConfigurator;
using EllaVan.ChangeReporterProviderInterfaces;
using EllaVan.ComputerCollectionCRProviderType;

namespace EllaVan.SCChangeReporterProvider
{
    public class ScheduleTaskCommandLineCreator : EllaVan.ChangeReporterProviderInterfaces.IScheduleTaskCommandLineCreator
    {
        private static string ms_ProfileOption = CmdLineParser.OPTION_PROFILE;

        public string CreateTaskScheduleCommandLine(IChangeReporterProviderClientProxy clientProxy, string strTaskParameters)
        {
            // format string
            string strFormat = StringTable.LookupString(111605714);
            // The format receives the profile option first and the managed object name second.
            return string.Format(strFormat, ms_ProfileOption, clientProxy.ManagedObjectName);
        }

        // Convert Configuration to TaskInfo (version 2) file, then save it to clientProxy.ManagedObject.ManagedObjectName file.
        public void SaveSCCRParameters(IChangeReporterProviderClientProxy clientProxy)
        {
            // Starting from the stored task info keeps any fields this method does not assign.
            CTaskInfo ti = TaskInfoLoader.Load(clientProxy.ManagedObjectName);
            if (ti == null)
            {
                ti = new CTaskInfo();
            }

            // The cast requires the concrete ChangeReporterConfigurator type and throws
            // InvalidCastException otherwise.
            EllaVan.ChangeReporterConfigurator.ChangeReporterConfigurator crConfigurator = (EllaVan.ChangeReporterConfigurator.ChangeReporterConfigurator)clientProxy.ChangeReporterConfigurator;

            // The profile name doubles as the key the task info is saved under at the end.
            ti.profileName = clientProxy.ManagedObjectName;
            ti.SmtpUserFrom = crConfigurator.Configuration.Settings.SMTPSettings.FromAddress;
            ti.SmtpPort = crConfigurator.Configuration.Settings.SMTPSettings.Port;
            ti.SmtpServer = crConfigurator.Configuration.Settings.SMTPSettings.ServerName;
            ti.SmtpUserName = crConfigurator.Configuration.Settings.SMTPSettings.UserName;
            ti.SmtpPass = crConfigurator.Configuration.Settings.SMTPSettings.Internal_FIPS_User_Password;
            ti.SmtpAuth = crConfigurator.Configuration.Settings.SMTPSettings.UseSmtpAuthChecked;
            ti.SmtpUseSSL = crConfigurator.Configuration.Settings.SMTPSettings.UseSSL;
            ti.UseSSLImplicit = crConfigurator.Configuration.Settings.SMTPSettings.UseSSLImpliced;

            // save history
            ti.bSaveHistory = crConfigurator.Configuration.Settings.RepositorySettings.LongTermArchivingPeriodEnabled;
            ti.iMonthsToSave = crConfigurator.Configuration.Settings.RepositorySettings.LongTermArchivingPeriod;
            ti.strLocalSavePath = crConfigurator.Configuration.Settings.RepositorySettings.StoreDataPath;

            // save to db
            ti.bSaveToDB = crConfigurator.Configuration.Settings.SQLReportingSettings.SQLReportingEnabled;

            SCConfigurator scConfigurator = new SCConfigurator();
            // A fresh configurator reads the proxy's current configuration text, so it sees what
            // the wizard pages last applied.
            scConfigurator.Load(clientProxy.ProviderConfiguration);
            ti.lstAdminAddrs = GetAdmins(scConfigurator);

            ti.bUseAgents = scConfigurator.Configuration.UseAgents;

            ti.Configuration = scConfigurator.Configuration.Configuration;
            ti.ConfigureAuditOnServers = scConfigurator.Configuration.ConfigureAuditOnServers;
            // The provider's enabled flag decides whether the task is marked as scheduled.
            ti.bTaskScheduled = scConfigurator.Configuration.EnableProvider;


            // Save Discovery Settings
            ManagedObject mObj = (ManagedObject)((IChangeReporterProviderClientProxy2)clientProxy).ManagedObject;
            List<ProviderReference> providerReferences = mObj.ProviderReferences;
            // The first reference whose provider name matches the computer-collection path,
            // ignoring case, supplies the discovery list.
            ProviderReference pr = providerReferences.Find(delegate(ProviderReference p)
            {
                return StringComparer.OrdinalIgnoreCase.Equals(p.ProviderName, ResourcesEx.WSCR_PROVIDER_INST_PATH);
            });
            // Without that reference EntryList is left as loaded, or as a new CTaskInfo sets it,
            // and only a trace line records the miss.
            if (pr != null)
            {
                ComputerCollectionConfigurator ccConfigurator = new ComputerCollectionConfigurator();
                ccConfigurator.Load(pr.SharedProviderConfigurationOverride);
                ti.EntryList = GetEntryList(ccConfigurator.Configuration.DiscoverySharedObjects);
            }
            else
            {
                Tracer.TraceInfo(StringTable.LookupString(111605281));
            }

            TaskInfoLoader.SaveFromManagedObject(ti, ti.profileName);
        }

        /// <summary>
        /// Keeps the input order and returns an empty list for an empty input.
        /// </summary>
        private List<BaseEntry> GetEntryList(List<DiscoverySharedObject> discoveredComputers)
        {
            List<BaseEntry> li = new List<BaseEntry>();
            
            foreach (DiscoverySharedObject dso in discoveredComputers)
            {
                BaseEntry be = null;

                // ! convert to server item which is specific to WSCR task


                switch (dso.Platform.ID)
                {
                    // Only platform ID 4 yields an entry; computers of any other platform are left
                    // out without a trace.
                    case 4:     // Windows
                        try
                        {
                            be = new WindowsEntry(dso);
                        }
                        catch (Exception ex)
                        {
                            // A computer whose entry cannot be built is traced and skipped, so one
                            // failure does not abort the whole list.
                            Tracer.TraceFormatInfo(StringTable.LookupString(111605373), dso.ToString(), ex);
                        }
                        break;
                }

                if (be != null)
                {
                    li.Add(be);
                }
            }

            return li;
        }


        private static List<string> GetAdmins(SCConfigurator SCConfigurator)
        {
            List<MailAddress> mai_mailaddresses = SCConfigurator.Configuration.MailAddresses;
            // Capacity covers every address, though only checked ones are copied: three addresses
            // with the second unchecked give two strings, in list order.
            List<string> li_recipients = new List<string>(mai_mailaddresses.Count);

            foreach (MailAddress mi_elem in mai_mailaddresses)
            {
                if (mi_elem.Checked) li_recipients.Add(mi_elem.Mail);
            }
            return li_recipients;
        }

    }


}
