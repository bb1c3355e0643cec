/*
 * Installs the agent on one computer when it is missing or its version is not supported, running
 * under the configured account when that account is valid. Before installing, it checks through
 * the remote registry that .NET Framework 4 with a Release value of at least 528040 is present.
 * After installing, it searches again to confirm that a supported version is now there. Exceptions
 * thrown here become a failed item in BaseInstallationTask.Execute, and this class commits the
 * computer after every run, whatever the result.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;

using UAVRServer.AgentInstallation.Interfaces;
using UAVRServer.AgentInstallation;
using UAVRServer.ManagedObjectManagement.ComputerManagement;
using UAVRServer.ManagedObjectManagement.ComputerManagement.Interfaces;
using UAVR.Common.InstalledProductsSearcher;
using Ellavan.UAVR.ConfigServer;
using Ellavan.UAVR.Common.Impersonation;

using TaskLib;
using UAVR;
using Ellavan.UAVR.Common.EventLog;


namespace UAVRServer.Tasks.InstallationTasks
{
    class InstallationTask : BaseInstallationTask
    {
        private readonly IComputer _computer;
        private readonly ILogWriter _logWriter;

        private TaskExecutionStatusEnum PerformOperation()
        {
            // A computer that failed before is skipped until its NextInstallationManagementTask
            // time has passed; for example, a next time of 10:30 checked at 10:00 gives SKIPPED.
            if (_computer.IsFailed && _computer.NextInstallationManagementTask > DateTime.Now)
                return TaskExecutionStatusEnum.SKIPPED;

            if (!IsFrameworkVersionAcceptable(InstallInfo.Settings.ComputerName))
            {
                // This throw reaches the base Execute catch, which fails the item with the
                // NoDotNetFramework message.
                throw new Exception(InstallationMessages.NoDotNetFramework);
            }

            var foundProduct = GetInstalledAgentInfo(InstallInfo.Settings.ComputerName);

            // A found agent with a supported version is left alone; otherwise the installer runs
            // with the NF4 property.
            if (foundProduct == null || !IsVersionSupported(foundProduct))
            {
                AgentInstaller.Install(InstallInfo.Settings.Account, InstallInfo.Settings.ComputerName, m_extProperties);
                // The search is repeated so the outcome reflects what the installer actually left
                // on the computer.
                foundProduct = GetInstalledAgentInfo(InstallInfo.Settings.ComputerName);

                if (foundProduct == null || !IsVersionSupported(foundProduct))
                {
                    TraceService.InstallationTaskLogger.Warning("{0} {1} version is not supported", InstallInfo.Settings.ComputerName,
                        foundProduct == null ? "unknown" : foundProduct.Version.ToString());
                    throw new Exception("Current agent product version is not supported");
                }
            }
            else
            {
                TraceService.InstallationTaskLogger.Warning("Product already installed on {0} computer. Install agent operation will not be performed.", InstallInfo.Settings.ComputerName);
            }

            return TaskExecutionStatusEnum.SUCCESSFUL;
        }        

        public InstallationTask(IComputer computer,
            IAgentInstaller agentInstaller,
            IInstalledProductSearcherFactory installedProductSearcherFactory, 
            ILogWriter logWriter,
            bool supportNetFramework4Enabled = true
        ) :
            base(computer.InstallInfo, agentInstaller, installedProductSearcherFactory, logWriter, false)
        {
            _computer = computer;
            _logWriter = logWriter;
            // bool.ToString gives "True" or "False" as the value of the NF4 property.
            m_extProperties = new Dictionary<string, string>
                {
                    {ExternalInstallProperties.NF4, supportNetFramework4Enabled.ToString()}
                };
        }

        /// <summary>
        /// Commit runs after every result, including FAILED, SKIPPED and the SUCCESSFUL the base
        /// returns when another task holds the computer's lock.
        /// </summary>
        public override TaskExecutionStatusEnum Execute()
        {
            var tmpResult = base.Execute();
            _computer.Commit();
            return tmpResult;
        }

        protected override TaskExecutionStatusEnum Perform()
        {
            var result = TaskExecutionStatusEnum.SUCCESSFUL;

            // With a valid account, PerformOperation runs inside the impersonation scope;
            // otherwise it runs under the current identity.
            if (SecuredAccount.IsValid(InstallInfo.Settings.Account))
            {
                var account = _computer.InstallInfo.Settings.Account;
                using (var importer =
                    new Impersonator(account.Domain, account.Username, 
                        account.SecurePassword, LogonUserLogonType.LOGON32_LOGON_NEW_CREDENTIALS))
                {
                    importer.Impersonate();
                    result = PerformOperation();
                }
            }
            else
            {
                result = PerformOperation();
            }

            return result;
        }

        private static bool IsFrameworkVersionAcceptable(string computerName)
        {
            object value;
            bool returnval;
            const string notificationMessageFormat = "Computer \"{0}\" has not .Net Framework 4.0 Full version installed.";
            // Opening the remote hive throws if the computer cannot be reached, and that exception
            // reaches the base Execute catch.
            using (var hklm = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, computerName))
            {
                using (var ndp48 = hklm.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full"))
                {
                    if (ndp48 != null)
                    {
                        var valueObj = ndp48.GetValue("Release");
                        if (valueObj != null)
                        {
                            value = valueObj;
                            TraceService.InstallationTaskLogger.Info(notificationMessageFormat + " Actual release value is '{1}'.", computerName, value.ToString());
                            // Release is read as a registry integer and compared with the minimum;
                            // for example, 528049 passes and 528000 fails.
                            return (int)value >= 528040;
                        }
                    }
                }

                // Reached when the key or its Release value is missing, so the check fails.
                TraceService.InstallationTaskLogger.Info(notificationMessageFormat + " Please install the framework version '{1}' or later.", computerName, 528040);
                returnval = false;
            }
            return returnval;

        }
        

        public override string ToString()
        {
            return string.Format("InstallationTask - TaskID:[{0}], TaskType:[{1}]", TaskID, TaskType);
        }

        private readonly Dictionary<string, string> m_extProperties;
    }
}
