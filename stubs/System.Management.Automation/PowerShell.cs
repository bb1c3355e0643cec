// Stand-in for System.Management.Automation.PowerShell: builds a command list and runs it on a
// runspace. There is no engine (see NoEngine): Invoke checks the runspace as PowerShell does, then
// returns no output and reports the error on Streams.Error, with the invocation states PowerShell
// goes through.
using System.Collections;
using System.Collections.ObjectModel;
using System.Management.Automation.Runspaces;
using System.Threading.Tasks;

namespace System.Management.Automation
{
    public enum PSInvocationState
    {
        NotStarted = 0,
        Running = 1,
        Stopping = 2,
        Stopped = 3,
        Completed = 4,
        Failed = 5,
        Disconnected = 6
    }

    public sealed class PSInvocationStateInfo
    {
        internal PSInvocationStateInfo(PSInvocationState state, Exception reason)
        {
            State = state;
            Reason = reason;
        }

        public PSInvocationState State { get; }

        public Exception Reason { get; }
    }

    public sealed class PSInvocationStateChangedEventArgs : EventArgs
    {
        internal PSInvocationStateChangedEventArgs(PSInvocationStateInfo info)
        {
            InvocationStateInfo = info;
        }

        public PSInvocationStateInfo InvocationStateInfo { get; }
    }

    public sealed class PowerShell : IDisposable
    {
        private PSCommand _commands = new PSCommand();
        private PSInvocationStateInfo _stateInfo = new PSInvocationStateInfo(PSInvocationState.NotStarted, null);
        private bool _disposed;

        private PowerShell()
        {
        }

        public static PowerShell Create()
        {
            return new PowerShell();
        }

        public PSCommand Commands
        {
            get { return _commands; }
            set { _commands = value ?? throw new ArgumentNullException(nameof(value)); }
        }

        private Runspace _runspace;

        /// <summary>With none given (and no pool), a PowerShell runs on a default local runspace of its own.</summary>
        public Runspace Runspace
        {
            get
            {
                if (_runspace == null && RunspacePool == null)
                {
                    _runspace = new Runspace(null, null);
                    _runspace.Open();
                }
                return _runspace;
            }
            set { _runspace = value; }
        }

        public RunspacePool RunspacePool { get; set; }

        public PSDataStreams Streams { get; } = new PSDataStreams();

        public Guid InstanceId { get; } = Guid.NewGuid();

        public bool IsNested { get; private set; }

        public PSInvocationStateInfo InvocationStateInfo => _stateInfo;

        public event EventHandler<PSInvocationStateChangedEventArgs> InvocationStateChanged;

        public PowerShell AddCommand(string cmdlet)
        {
            _commands.AddCommand(cmdlet);
            return this;
        }

        public PowerShell AddCommand(string cmdlet, bool useLocalScope)
        {
            _commands.AddCommand(cmdlet, useLocalScope);
            return this;
        }

        public PowerShell AddParameter(string parameterName)
        {
            _commands.AddParameter(parameterName);
            return this;
        }

        public PowerShell AddParameter(string parameterName, object value)
        {
            _commands.AddParameter(parameterName, value);
            return this;
        }

        public PowerShell AddParameters(IDictionary parameters)
        {
            foreach (DictionaryEntry entry in parameters)
            {
                _commands.AddParameter(entry.Key.ToString(), entry.Value);
            }
            return this;
        }

        /// <summary>The items of a list are positional arguments.</summary>
        public PowerShell AddParameters(IList parameters)
        {
            foreach (var value in parameters)
            {
                _commands.AddArgument(value);
            }
            return this;
        }

        public PowerShell AddArgument(object value)
        {
            _commands.AddArgument(value);
            return this;
        }

        public PowerShell AddScript(string script)
        {
            _commands.AddScript(script);
            return this;
        }

        public PowerShell AddScript(string script, bool useLocalScope)
        {
            _commands.AddScript(script, useLocalScope);
            return this;
        }

        public Collection<PSObject> Invoke()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(nameof(PowerShell));
            }
            if (_commands.Commands.Count == 0)
            {
                throw new InvalidOperationException("No commands are specified.");
            }
            // A PowerShell with no runspace would run on a new default one; a given one must be open.
            Runspace?.EnsureOpened();
            SetState(PSInvocationState.Running, null);
            Streams.Error.Add(NoEngine.CreateError(_commands.Commands, Runspace));
            SetState(PSInvocationState.Completed, null);
            return new Collection<PSObject>();
        }

        public Collection<T> Invoke<T>()
        {
            var result = new Collection<T>();
            foreach (var item in Invoke())
            {
                result.Add((T)item.BaseObject);
            }
            return result;
        }

        public IAsyncResult BeginInvoke()
        {
            return Task.Run(() =>
            {
                var output = new PSDataCollection<PSObject>();
                foreach (var item in Invoke())
                {
                    output.Add(item);
                }
                return output;
            });
        }

        public PSDataCollection<PSObject> EndInvoke(IAsyncResult asyncResult)
        {
            return ((Task<PSDataCollection<PSObject>>)asyncResult).GetAwaiter().GetResult();
        }

        /// <summary>Invoke runs to its end at once here, so only a run still marked Running is stopped.</summary>
        public void Stop()
        {
            if (_stateInfo.State == PSInvocationState.Running)
            {
                SetState(PSInvocationState.Stopped, null);
            }
        }

        public IAsyncResult BeginStop(AsyncCallback callback, object state)
        {
            Stop();
            var task = Task.FromResult(state);
            callback?.Invoke(task);
            return task;
        }

        public void EndStop(IAsyncResult asyncResult)
        {
            ((Task)asyncResult).GetAwaiter().GetResult();
        }

        public PowerShell CreateNestedPowerShell()
        {
            return new PowerShell { Runspace = Runspace, IsNested = true };
        }

        public void Dispose()
        {
            _disposed = true;
        }

        private void SetState(PSInvocationState state, Exception reason)
        {
            _stateInfo = new PSInvocationStateInfo(state, reason);
            InvocationStateChanged?.Invoke(this, new PSInvocationStateChangedEventArgs(_stateInfo));
        }
    }
}
