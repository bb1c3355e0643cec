/*
 * Chains two stages of PowerShell commands. Commands from the initial range creator are handed out
 * first, and the objects each returned command produces become input for follow-up commands built
 * by a supplied function. Every handed-out command is wrapped so that its results are queued once
 * they are processed. A set of running ids tracks which results are still pending, so the creator
 * keeps waiting while any command is outstanding. The queue is locked and the ids are held in a
 * SynchronizedCollection so that callbacks can update them from other threads.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using System.Threading;
using Ellavan.Common.Powershell;

#endregion

namespace Ellavan.ADA.ExchangeServer.CommandExecution
{
    public class NestedCommandCreator : IRangeCommandCreator
    {
        private readonly IRangeCommandCreator _initialCreator;
        private readonly Func<PSObject, IPowershellConnection, IPowershellCommand> _nestedCommandCreatorFunc;

        /// <summary>
        /// Objects produced by finished commands, waiting to be fed to _nestedCommandCreatorFunc in
        /// first-in, first-out order.
        /// </summary>
        private readonly List<PSObject> _nestedCommandInputObjects;
        /// <summary>
        /// Ids of handed-out commands whose results have not yet come back through
        /// ResultsProcessedCallback.
        /// </summary>
        private readonly SynchronizedCollection<Guid> _runningCommandIds;

        public NestedCommandCreator(IRangeCommandCreator initialCreator,
            Func<PSObject, IPowershellConnection, IPowershellCommand> commandCreationFunc)
        {
            _initialCreator = initialCreator;
            _nestedCommandCreatorFunc = commandCreationFunc;
            _runningCommandIds = new SynchronizedCollection<Guid>();
            _nestedCommandInputObjects = new List<PSObject>();
        }

        public bool TryGetNextCommand(IPowershellConnection connection, out IPowershellCommand command)
        {
            if (!_initialCreator.TryGetNextCommand(connection, out command))
            {
                // Once the initial creator is exhausted, this polls once a second until a result
                // is queued or no command is still running. With nothing queued and nothing
                // running, it falls through and returns false.
                while (_nestedCommandInputObjects.Count == 0 && _runningCommandIds.Count > 0)
                {
                    Thread.Sleep(1000);
                }

                PSObject psObject = null;
                lock (_nestedCommandInputObjects)
                {
                    if (_nestedCommandInputObjects.Count > 0)
                    {
                        psObject = _nestedCommandInputObjects.First();
                        _nestedCommandInputObjects.RemoveAt(0);
                    }
                }

                if (psObject != null)
                {
                    command = _nestedCommandCreatorFunc(psObject, connection);
                }
                else
                {
                    return false;
                }
            }

            // Initial and nested commands are both wrapped, so objects returned by nested commands
            // are queued too and can spawn further nested commands.
            Guid callerId = Guid.NewGuid();
            _runningCommandIds.Add(callerId);
            command = new CallbackPowershellCommand(command,
                psObject => ResultsProcessedCallback(psObject, callerId));

            return true;
        }

        private void ResultsProcessedCallback(IEnumerable<PSObject> psObjects, Guid callerId)
        {
            // The scan runs from the end so that RemoveAt(i) does not shift unchecked entries.
            // Results are queued before the id is removed, so the wait loop never stops treating
            // this command as running before its results are available.
            for (int i = _runningCommandIds.Count - 1; i >= 0; i--)
            {
                if (callerId.Equals(_runningCommandIds[i]))
                {
                    lock (_nestedCommandInputObjects)
                    {
                        _nestedCommandInputObjects.AddRange(psObjects);
                    }
                    _runningCommandIds.RemoveAt(i);
                    break;
                }
            }
        }
    }
}
