/*
 * Turns notifications from a SitNodeHandler into commands. The constructor starts that handler and
 * registers a callback, and the callback reads an update command through the command reader and
 * raises NewCommandEvent with it. Failures and cancellations during reading or subscriber handling
 * are logged and not passed on.
 */
using System;
using Ellavan.Common.Sit.Provider;
using Ellavan.AuditCore;
using Ellavan.Common.Sit;
using Ellavan.Common.Sit.UI.StateInTimeCommand.Reader;



namespace Ellavan.Common.Sit.UI.StateInTimeCommand.Handler
{
    public class StateInTimeCommandHandler : IStateInTimeCommandHandler, IDisposable
    {
        public event Action<IStateInTimeCommand> NewCommandEvent;

        public StateInTimeCommandHandler(ICommandReader commandReader, 
            IProvider<IConfigServer> configServerProvider,
            string auditedSystemId,
            ICommandHandlerLog log)
        {
            _commandReader = commandReader;
            _log = log;

            _reader = new SitNodeHandler(configServerProvider, auditedSystemId, log);
            _reader.Start();
            _reader.AddHandler(RawEventsFolderExists);
        }

        /// <summary>
        /// The node argument is not used. Each notification reads the current command again through
        /// the command reader.
        /// </summary>
        private void RawEventsFolderExists(IACNode node)
        {
            try
            {
                _log.CommandHandlingStarted();
                var commandInvokable = _commandReader.ReadUpdateCommand();
                // Subscribers run synchronously inside the try block. Their exceptions are logged
                // as handling failures, and success is logged only after every subscriber has
                // returned.
                NewCommandEvent?.Invoke(commandInvokable);
                _log.CommandHandlingSucceded(commandInvokable.UpdateCommandIdentificator, commandInvokable.CommandName);
            }
            catch (OperationCanceledException)
            {
                _log.CommandHandlingCanceled();
            }
            catch (Exception ex)
            {
                _log.CommandHandlingFailed(ex);
            }
        }

        /// <summary>
        /// Only the node handler created here is disposed; the reader and the log passed in are
        /// left to their owner.
        /// </summary>
        public void Dispose()
        {
            _reader?.Dispose();
        }

        private readonly SitNodeHandler _reader;

        readonly ICommandReader _commandReader;

        readonly ICommandHandlerLog _log;
    }
}
