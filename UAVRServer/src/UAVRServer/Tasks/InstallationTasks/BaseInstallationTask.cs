/*
 * Common frame for agent install and uninstall tasks on one remote computer. Execute takes a
 * monitor lock per computer, calls the subclass's Perform, and marks the item complete on
 * SUCCESSFUL. Any exception becomes a failure message stored on the item, with a FAILED result.
 * Helpers let subclasses find the installed agent product by display name through the searcher
 * factory, and check its version against the supported-versions file shipped beside the server.
 * Within the process, only one install or uninstall can run per computer name at a time.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using Microsoft.Win32;

using TaskLib;
using UAVR.Common.InstalledProductsSearcher;
using UAVR.Common.Impersonation;

using UAVR;
using UAVRServer.ManagedObjectManagement.ComputerManagement;
using UAVRServer.ManagedObjectManagement.ComputerManagement.Installation;
using UAVRServer.AgentInstallation;
using UAVRServer.AgentInstallation.Interfaces;
using UAVRServer.AgentInstallation.Helpers;
using Ellavan.UAVR.Common.EventLog;
using UAVR.Common.Helpers;

namespace UAVRServer.Tasks.InstallationTasks
{
    abstract class BaseInstallationTask : BaseTask
    {
        protected BaseInstallationTask(IInstallableItem installInfo,
            IAgentInstaller agentInstaller,
            IInstalledProductSearcherFactory installedProductSearcherFactory,
            ILogWriter logWriter,
            bool throwIfNotSupported)
            : base(installInfo.Settings.ComputerName, TaskType.INSTALLATION)
        {
            m_InstalledProductSearcherFactory = installedProductSearcherFactory;
            InstallInfo = installInfo;
            AgentInstaller = agentInstaller;
            _logWriter = logWriter;
            _throwIfNotSupportedPlatform = throwIfNotSupported;
        }

        public override TaskExecutionStatusEnum Execute()
        {
            TraceService.InstallationTaskLogger.Debug("Start to process installation {0} with account"
                , new object[] { this, InstallInfo.Settings.Account });

            // Interning makes every task for the same computer name lock on the same string
            // instance; for example, two tasks for "PC1" both lock "Computer_PC1".
            var lockStr = string.Intern(@"Computer_" + InstallInfo.Settings.ComputerName);

            // TryEnter does not wait. If another task holds this computer's lock, Perform is
            // skipped and SUCCESSFUL is returned at the end, without completing or failing the
            // item.
            if (Monitor.TryEnter(lockStr))
            {
                try
                {
                    TaskExecutionStatusEnum retVal = Perform();
                    // Only a SUCCESSFUL result from Perform completes the item; other statuses
                    // such as SKIPPED return without touching it.
                    if (retVal == TaskExecutionStatusEnum.SUCCESSFUL)
                        InstallInfo.Complete();
                    return retVal;
                }
                catch (Exception e)
                {
                    TraceService.InstallationTaskLogger.Error(string.Format("Error while processing {0}", _throwIfNotSupportedPlatform ? "uninstallation" : "installation"), e);
                    // Known exception kinds get fixed user messages; any other exception passes
                    // its own Message to Fail.
                    var message = e.Message;
                    if (e is ImpersonationException)
                    { 
                        message = String.Format(InstallationMessages.ImpersonationException, InstallInfo.Settings.Account);
                    }
                    else if (ExceptionHelper.IsWMIException(e))
                    {
                        message = InstallationMessages.InstErrRPCInavaliable;
                    }
                    else if (e is ProductSearchException)
                    {
                        message = InstallationMessages.UnableToGetInstalledProduct;
                    }

                    InstallInfo.Fail(message);
                    return TaskExecutionStatusEnum.FAILED;
                }
                finally
                {
                    // Runs on every path once TryEnter has succeeded, including after the catch
                    // has recorded a failure.
                    Monitor.Exit(lockStr);
                }
            }

            return TaskExecutionStatusEnum.SUCCESSFUL;
        }

        private static Version GetCurrentVersion()
        {
            var executingAssembly = Assembly.GetExecutingAssembly();
            var currentVersion = executingAssembly.GetName().Version;
            return currentVersion;
        }

        /// <summary>
        /// Looks for the current product name first and falls back to the older name only when
        /// nothing was found. Searcher errors are logged but do not stop the search, and null means
        /// neither name was found.
        /// </summary>
        protected ProductInfo GetInstalledAgentInfo(string computerName)
        {
            var searcher = m_InstalledProductSearcherFactory.MakeSearcher(computerName);
            var result = searcher.Find(GetAgentDisplayName());

            if (searcher.HasError)
            {
                foreach (var error in searcher.Errors)
                {
                    if (error.HasException)
                        TraceService.InstallationTaskLogger.Error(error.Message, error.Exception);
                    else
                        TraceService.InstallationTaskLogger.Warning(error.Message);                    
                }
            }

            if (result == null)
                result = searcher.Find(GetAgentPreviousDisplayName());

            if (result != null)
                TraceService.InstallationTaskLogger.Debug("Found installed product {0} on computer '{1}'", GetAgentDisplayName(), computerName);
            else
                TraceService.InstallationTaskLogger.Debug("Unable to find product {0} on computer '{1}'", GetAgentDisplayName(), computerName);

            return result;
        }

        private string GetAgentDisplayName()
        {
            return StringResources.PRODUCT_NAME;
        }

        private string GetAgentPreviousDisplayName()
        {
            return "Activity Which Video";
        }

        /// <summary>
        /// The supported-versions XML is read from an Agent folder that sits beside the directory
        /// holding this assembly. The found agent's version is judged against this assembly's own
        /// version, and a null directory raises NullReferenceException.
        /// </summary>
        protected static bool IsVersionSupported(ProductInfo foundProduct)
        {
            var executionLocation = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            if (executionLocation == null)
                throw new NullReferenceException("executionLocation");
            var supportedAgentVersionHolder
                = new SupportedAgentVersionHolder(
                    TraceService.TaskLogger, 
                    Path.Combine(executionLocation, @"..\Agent\SupportedAgentsVersion.xml"));
            var currentVersion = GetCurrentVersion();
            return supportedAgentVersionHolder.IsVersionSupported(foundProduct.Version, currentVersion);
        }

        /// <summary>
        /// Does the actual work; any exception it throws becomes FAILED, with a message recorded on
        /// the item.
        /// </summary>
        protected abstract TaskExecutionStatusEnum Perform();

        private readonly IInstalledProductSearcherFactory m_InstalledProductSearcherFactory;
        private readonly ILogWriter _logWriter;

        /// <summary>
        /// The item whose Complete or Fail records the outcome of the task.
        /// </summary>
        protected readonly IInstallableItem InstallInfo;
        protected readonly IAgentInstaller AgentInstaller;

        private readonly bool _throwIfNotSupportedPlatform;
    }    
}
