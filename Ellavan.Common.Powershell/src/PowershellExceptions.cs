using System;
using System.Runtime.Serialization;

namespace Ellavan.Common.Powershell
{
    /// <summary>
    /// A PowerShell connection or session fault that is not a command error.
    /// </summary>
    [Serializable]
    public class PowershellException : Exception
    {
        public PowershellException(string message) : base(message)
        {
        }

        public PowershellException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected PowershellException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// No worker of a PowershellConnectionPool could be started.
    /// </summary>
    [Serializable]
    public class PowershellConnectionNotAvailableException : Exception
    {
        public PowershellConnectionNotAvailableException(string message) : base(message)
        {
        }

        protected PowershellConnectionNotAvailableException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// A group policy sets an execution policy that does not let the scripts run.
    /// </summary>
    [Serializable]
    public class ExecutionPolicyValidationException : Exception
    {
        public ExecutionPolicyValidationException(string message) : base(message)
        {
        }

        protected ExecutionPolicyValidationException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// The MSOnline module does not answer in the runspace.
    /// </summary>
    [Serializable]
    public class MSOnlineModuleNotInstalledException : Exception
    {
        public MSOnlineModuleNotInstalledException() : base("The MSOnline PowerShell module is not installed.")
        {
        }

        protected MSOnlineModuleNotInstalledException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
