// Stand-in for the System.Management.Automation stream records (ErrorRecord, WarningRecord,
// ProgressRecord) and the exceptions PowerShell reports (RuntimeException, RemoteException).
using System.Collections.ObjectModel;

namespace System.Management.Automation
{
    public enum ErrorCategory
    {
        NotSpecified = 0,
        NotInstalled = 12
    }

    public class ErrorRecord
    {
        public ErrorRecord(Exception exception, string errorId, ErrorCategory errorCategory, object targetObject)
        {
            Exception = exception ?? throw new ArgumentNullException(nameof(exception));
            FullyQualifiedErrorId = errorId ?? string.Empty;
            TargetObject = targetObject;
        }

        public Exception Exception { get; }

        public string FullyQualifiedErrorId { get; }

        public object TargetObject { get; }

        public override string ToString()
        {
            return Exception.Message;
        }
    }

    public class WarningRecord
    {
        public WarningRecord(string message)
        {
            Message = message;
        }

        public string Message { get; }

        public override string ToString()
        {
            return Message;
        }
    }

    public class ProgressRecord
    {
    }

    public class RuntimeException : SystemException
    {
        public RuntimeException()
        {
        }

        public RuntimeException(string message) : base(message)
        {
        }

        public RuntimeException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public class RemoteException : RuntimeException
    {
        public RemoteException()
        {
        }

        public RemoteException(string message) : base(message)
        {
        }

        public RemoteException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>The output, error and warning buffers of a PowerShell run.</summary>
    public class PSDataCollection<T> : Collection<T>
    {
    }

    public sealed class PSDataStreams
    {
        internal PSDataStreams()
        {
        }

        public PSDataCollection<ErrorRecord> Error { get; } = new PSDataCollection<ErrorRecord>();

        public PSDataCollection<WarningRecord> Warning { get; } = new PSDataCollection<WarningRecord>();
    }
}
