/*
 * Removes the agent from one computer by finding its installed product code and passing it to the
 * installer, under the configured account's credentials when that account is valid. If no agent is
 * found, it only logs a warning and still reports success. The computer is committed only when the
 * base Execute returns SUCCESSFUL.
 */
using UAVRServer.AgentInstallation.Interfaces;
using UAVRServer.ManagedObjectManagement.ComputerManagement.Interfaces;

using TaskLib;
using UAVR.Common.InstalledProductsSearcher;
using Ellavan.UAVR.ConfigServer;
using Ellavan.UAVR.Common.Impersonation;
using Ellavan.UAVR.Common.EventLog;

namespace UAVRServer.Tasks.InstallationTasks
{
    class UnInstallationTask : BaseInstallationTask
    {
        private readonly IComputer _computer;

        private void PerformOperation()
        {
            // Uses the product code of whichever display name the base search matched, the current
            // one or the older one.
            var foundProduct = GetInstalledAgentInfo(InstallInfo.Settings.ComputerName);
            if (foundProduct != null)
                AgentInstaller.Uninstall(InstallInfo.Settings.Account, InstallInfo.Settings.ComputerName, foundProduct.ProductCode);
            else
                UAVR.TraceService.InstallationTaskLogger.Warning(
                    "Product is not installed on {0} computer. Uninstall agent operation will not be performed.", InstallInfo.Settings.ComputerName);
        }

        public UnInstallationTask(IComputer computer,
            IAgentInstaller agentInstaller,
            UAVR.Common.InstalledProductsSearcher.IInstalledProductSearcherFactory installedProductSearcherFactory,
            ILogWriter logWriter)
            : base(computer.InstallInfo, agentInstaller, installedProductSearcherFactory, logWriter, false)
        {
            _computer = computer;
        }

        public override TaskExecutionStatusEnum Execute()
        {
            var result = base.Execute();
            
            // FAILED results leave the computer uncommitted, but the SUCCESSFUL the base returns
            // when another task holds the computer's lock still commits.
            if (result == TaskExecutionStatusEnum.SUCCESSFUL)
                _computer.Commit();

            return result;
        }

        /// <summary>
        /// Returns SUCCESSFUL whenever no exception is thrown, even when nothing was uninstalled;
        /// any exception becomes FAILED in the base.
        /// </summary>
        protected override TaskExecutionStatusEnum Perform()
        {
            if (SecuredAccount.IsValid(InstallInfo.Settings.Account))
            {
                var account = InstallInfo.Settings.Account;
                using (var importer = new Impersonator(account.Domain, account.Username, account.SecurePassword, LogonUserLogonType.LOGON32_LOGON_NEW_CREDENTIALS))
                {
                    importer.Impersonate();
                    PerformOperation();
                }
            }
            else { PerformOperation(); }

            return TaskExecutionStatusEnum.SUCCESSFUL;
        }


        public override string ToString()
        {
            return string.Format("UnInstallationTask - TaskID:[{0}], TaskType:[{1}]", TaskID, TaskType);
        }

    }
}
