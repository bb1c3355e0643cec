// Stand-in for System.Management.Automation.Runspaces.Runspace, RunspaceFactory and the connection
// info classes. A runspace opens and closes and keeps its state as PowerShell's does; there is no
// engine behind it, so what runs in it reports the error of NoEngine.
using System.Management.Automation.Host;

namespace System.Management.Automation.Runspaces
{
    public enum RunspaceState
    {
        BeforeOpen = 0,
        Opening = 1,
        Opened = 2,
        Closed = 3,
        Closing = 4,
        Broken = 5,
        Disconnecting = 6,
        Disconnected = 7,
        Connecting = 8
    }

    public sealed class RunspaceStateInfo
    {
        internal RunspaceStateInfo(RunspaceState state)
        {
            State = state;
        }

        public RunspaceState State { get; }

        public Exception Reason => null;

        public override string ToString()
        {
            return State.ToString();
        }
    }

    public class Runspace : IDisposable
    {
        private RunspaceStateInfo _stateInfo = new RunspaceStateInfo(RunspaceState.BeforeOpen);

        internal Runspace(PSHost host, RunspaceConnectionInfo connectionInfo)
        {
            Host = host;
            ConnectionInfo = connectionInfo;
        }

        internal PSHost Host { get; }

        internal RunspaceConnectionInfo ConnectionInfo { get; }

        internal Uri ConnectionUri => (ConnectionInfo as WSManConnectionInfo)?.ConnectionUri;

        public RunspaceStateInfo RunspaceStateInfo => _stateInfo;

        /// <summary>A runspace opens once; opening it again, or after Close, throws.</summary>
        public void Open()
        {
            if (_stateInfo.State != RunspaceState.BeforeOpen)
            {
                throw new InvalidRunspaceStateException(string.Format("Cannot open the runspace because its state is {0}.", _stateInfo.State));
            }
            _stateInfo = new RunspaceStateInfo(RunspaceState.Opened);
        }

        public void Close()
        {
            _stateInfo = new RunspaceStateInfo(RunspaceState.Closed);
        }

        public void Dispose()
        {
            Close();
        }

        public Pipeline CreatePipeline()
        {
            return new Pipeline(this);
        }

        /// <summary>Throws unless the runspace is open, as an invocation on it does in PowerShell.</summary>
        internal void EnsureOpened()
        {
            if (_stateInfo.State != RunspaceState.Opened)
            {
                throw new InvalidRunspaceStateException(string.Format("The runspace is not open; its state is {0}.", _stateInfo.State));
            }
        }
    }

    public static class RunspaceFactory
    {
        public static Runspace CreateRunspace(PSHost host)
        {
            if (host == null)
            {
                throw new ArgumentNullException(nameof(host));
            }
            return new Runspace(host, null);
        }

        public static Runspace CreateRunspace(RunspaceConnectionInfo connectionInfo)
        {
            if (connectionInfo == null)
            {
                throw new ArgumentNullException(nameof(connectionInfo));
            }
            return new Runspace(null, connectionInfo);
        }
    }

    /// <summary>A pool of runspaces; the product only passes it through PowerShell.RunspacePool.</summary>
    public sealed class RunspacePool
    {
        internal RunspacePool()
        {
        }
    }

    public abstract class RunspaceConnectionInfo
    {
    }

    public enum AuthenticationMechanism
    {
        Default = 0,
        Basic = 1,
        Negotiate = 2,
        NegotiateWithImplicitCredential = 3,
        Credssp = 4,
        Digest = 5,
        Kerberos = 6
    }

    public sealed class WSManConnectionInfo : RunspaceConnectionInfo
    {
        public WSManConnectionInfo(Uri uri, string shellUri, PSCredential credential)
        {
            ConnectionUri = uri ?? throw new ArgumentNullException(nameof(uri));
            ShellUri = shellUri;
            Credential = credential;
        }

        public Uri ConnectionUri { get; }

        public string ShellUri { get; }

        public PSCredential Credential { get; }

        public AuthenticationMechanism AuthenticationMechanism { get; set; }
    }

    public class InvalidRunspaceStateException : SystemException
    {
        public InvalidRunspaceStateException()
        {
        }

        public InvalidRunspaceStateException(string message) : base(message)
        {
        }

        public InvalidRunspaceStateException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
