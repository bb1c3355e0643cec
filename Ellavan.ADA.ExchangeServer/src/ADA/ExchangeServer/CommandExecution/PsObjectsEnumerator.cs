/*
 * Enumerates PSObjects lazily across a series of commands from a range creator. The next command
 * runs only once the buffered results of the previous one are used up. MoveNext skips commands
 * that return nothing and ends when the creator yields no more commands; Reset is not supported.
 */
using System.Collections;
using System.Collections.Generic;
using System.Management.Automation;
using Ellavan.Common.Powershell;

namespace Ellavan.ADA.ExchangeServer.CommandExecution
{
    public class PsObjectsEnumerator : IEnumerator<PSObject>
    {
        private readonly IPowershellConnection _connection;
        private readonly IRangeCommandCreator _creator;

        private List<PSObject> _enumeratedResults;
        private int _processedResultsCounter;

        public PsObjectsEnumerator(IPowershellConnection connection, IRangeCommandCreator creator)
        {
            _creator = creator;
            _connection = connection;
            _enumeratedResults = new List<PSObject>();
            _processedResultsCounter = 0;
        }

        public void Dispose()
        {
            _enumeratedResults = null;
        }

        public bool MoveNext()
        {
            // This is true on the first call, since both values start at zero, and again whenever
            // every buffered result has been returned.
            bool newCommandExecutionRequired = _processedResultsCounter >= _enumeratedResults.Count;
            if (newCommandExecutionRequired)
            {
                _enumeratedResults = new List<PSObject>();
                _processedResultsCounter = 0;

                IPowershellCommand command;

                // Keeps executing commands until one returns at least one object, so an empty
                // batch does not end the enumeration early; for example, batches of 0, 0 and 3
                // objects yield those 3.
                while (_enumeratedResults.Count == 0 && _creator.TryGetNextCommand(_connection, out command))
                {
                    ICollection<PSObject> psObjectCollection = command.Execute();
                    _enumeratedResults.AddRange(psObjectCollection);
                }
            }

            bool resultsPresented = _enumeratedResults.Count > 0;
            if (resultsPresented)
            {
                Current = _enumeratedResults[_processedResultsCounter++];
                return true;
            }

            return false;
        }

        public PSObject Current { get; private set; }

        object IEnumerator.Current
        {
            get { return Current; }
        }

        public void Reset()
        {
            throw new System.NotSupportedException();
        }
    }
}
