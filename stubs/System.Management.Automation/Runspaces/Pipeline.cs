// Stand-in for System.Management.Automation.Runspaces.Pipeline and PipelineReader<T>: a pipeline of
// commands on a runspace, whose errors are read from Error. With no engine (see NoEngine) Invoke
// returns no output and puts the error, wrapped in a PSObject as PowerShell does, on Error.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace System.Management.Automation.Runspaces
{
    public class Pipeline : IDisposable
    {
        private readonly Runspace _runspace;
        private readonly PipelineReader<object> _error = new PipelineReader<object>();

        internal Pipeline(Runspace runspace)
        {
            _runspace = runspace;
        }

        public CommandCollection Commands { get; } = new CommandCollection();

        public PipelineReader<object> Error => _error;

        public Collection<PSObject> Invoke()
        {
            _runspace.EnsureOpened();
            _error.Write(new PSObject(NoEngine.CreateError(Commands, _runspace)));
            return new Collection<PSObject>();
        }

        public void Dispose()
        {
        }
    }

    public class PipelineReader<T>
    {
        private readonly Queue<T> _items = new Queue<T>();

        internal PipelineReader()
        {
        }

        public int Count
        {
            get { lock (_items) return _items.Count; }
        }

        internal void Write(T item)
        {
            lock (_items) _items.Enqueue(item);
        }

        /// <summary>Takes every item waiting in the reader; a second call finds none.</summary>
        public Collection<T> ReadToEnd()
        {
            lock (_items)
            {
                var result = new Collection<T>(new List<T>(_items));
                _items.Clear();
                return result;
            }
        }
    }
}
