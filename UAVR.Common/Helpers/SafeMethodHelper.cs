// Part of UAVR.Common, missing from the tree and written from its callers (175).
using System;
using System.Linq;

namespace UAVR.Common.Helpers
{
    public static class SafeMethodHelper
    {
        /// <summary>Runs the action; an exception goes to the handler. True when the action finished.</summary>
        public static bool DoSafe<T>(Action<T> action, T argument, Action<Exception> exceptionHandler)
        {
            try
            {
                action(argument);
                return true;
            }
            catch (Exception e)
            {
                exceptionHandler(e);
                return false;
            }
        }
    }
}

namespace UAVR.Common
{
    public static class DataUtils
    {
        /// <summary>Whether both arrays hold the same bytes (two nulls are equal, a null and an array are not).</summary>
        public static bool ByteArrayEqual(byte[] first, byte[] second) =>
            first == null || second == null ? first == second : first.SequenceEqual(second);
    }

    /// <summary>Where an agent is installed on a computer, and how the server reaches it there.</summary>
    public static class InstallationConstants
    {
        public const string AGENT_INSTALL_DIRECTORY = @"%ProgramFiles%\Ellavan\UAVR Agent";
        /// <summary>The folder of the admin share of a computer ({0}) that packages are copied to.</summary>
        public const string ADMIN_SHARE_PATTERN = @"\\{0}\admin$\Temp\UAVR";
    }
}

namespace UAVR.Common.Impersonation
{
    /// <summary>A logon as another account failed.</summary>
    public class ImpersonationException : Exception
    {
        public ImpersonationException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}

namespace UAVR.Common.Configuration
{
    /// <summary>The app settings (X.exe.config) that the UAVR server's engine reads.</summary>
    public static class ServerEngineConfigurationConstants
    {
        public const string AdditionalWorkersCount = "AdditionalWorkersCount";
        public const string DeferredTaskReadyCheckInterval = "DeferredTaskReadyCheckInterval";
        public const string DefaultReDeferrPeriod = "DefaultReDeferrPeriod";
        public const string WorkersCorrectStopTimeout = "WorkersCorrectStopTimeout";
        public const string WorkersInteruptTimeout = "WorkersInteruptTimeout";
        public const string ConfigurationCheckInterval = "ConfigurationCheckInterval";
        public const string ComputerSourceRefreshInterval = "ComputerSourceRefreshInterval";
        public const string AgentInstallationTaskInterval = "AgentInstallationTaskInterval";
        public const string InstallationRetryingPeriod = "InstallationRetryingPeriod";
        public const string ManagedObjectTaskFailDelay = "ManagedObjectTaskFailDelay";
        public const string RegistryBasedTaskEnabledCheckInteval = "RegistryBasedTaskEnabledCheckInteval";
        public const string ConfigBasedTaskEnabledCheckInteval = "ConfigBasedTaskEnabledCheckInteval";
        public const string MailTaskRescheduleOnSuccess = "MailTaskRescheduleOnSuccess";
        public const string SessionReplicationRescheduleOnSucces = "SessionReplicationRescheduleOnSuccess";
        public const string EventlogMessageSkipDuplicationInterval = "EventlogMessageSkipDuplicationInterval";
        public const string WCFMaxReceivedMessageSize = "WCFMaxReceivedMessageSize";
    }
}
