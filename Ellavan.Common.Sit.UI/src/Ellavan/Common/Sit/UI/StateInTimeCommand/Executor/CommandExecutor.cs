/*
 * Runs state-in-time commands of two kinds: one uploads and removes historical sessions for each
 * container, and the other cancels an upload that is in progress. Execute wraps ExecuteCommand,
 * logs any cancellation or failure, and then reports the gathered error flags through the
 * failed-command event. The upload path compares each client container's session states with the
 * product sessions map, calls the upload and remove handlers set from outside for completed
 * sessions, and writes new states back to the map. A ManualResetEvent stays reset while an upload
 * runs, so a cancel command can block until the upload has exited. Errors gather as bit flags in
 * _uploadSessionErrorLevel, which all these methods share and which is cleared at the start of
 * each command.
 */
using Ellavan.Common.Sit;
using Ellavan.Common.Sit.Cancellation;
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.UI.ExtensionsAndHelpers;
using Ellavan.Common.Sit.UI.SessionsState;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;


namespace Ellavan.Common.Sit.UI.StateInTimeCommand.Executor
{
    /// <summary>
    /// Runs commands by name and reports their outcome through events; the handler properties must
    /// be set before an upload command arrives.
    /// </summary>
    public class CommandExecutor : ICommandExecutor, IDisposable
    {
        /// <summary>
        /// Raised with the command's identifier just before an upload starts.
        /// </summary>
        public event Action<Guid> OnStartingCommandExecution;

        /// <summary>
        /// Raised with an empty message when an upload ends with no container or item error flags.
        /// </summary>
        public event Action<string> OnCompletedCommand;

        /// <summary>
        /// Raised after a cancel command has cancelled the token and the running upload has exited.
        /// </summary>
        public event Action OnStoppedCommand;

        /// <summary>
        /// Raised with the formatted warning text when any error flag is set after a command that
        /// was not cancelled.
        /// </summary>
        public event Action<string> OnFailedCommandExecution;

        /// <summary>
        /// Raised first, just before each completed, stopped or failed event.
        /// </summary>
        public event Action OnFinishedCommandExecution;

        /// <summary>
        /// Called for each completed product session that the client container no longer lists.
        /// </summary>
        public Action<ContainerKey, DateTime, ICancellationToken> OnHistoricalSessionRemoveHandler { get; set; }

        /// <summary>
        /// Called for each completed client session whose state differs from the product map; it
        /// also receives UploadHistoricalSessionHandler, so it can report the status of each item.
        /// </summary>
        public Action<ContainerKey, DateTime, Action<ItemKey, DateTime, StatusLevel, Exception>, ICancellationToken> OnHistoricalSessionUploadHandler { get; set; }

        public CommandExecutor(IContainerSessionsMapProvider sessionsMapProvider,
            ICommandExecutorLog commandExecutorLog,
            IHistoricalSessionUploadRemoveLog historicalSessionLog)
        {
            _sessionsMapProvider = Throw.IfNullElseReturn(sessionsMapProvider, nameof(sessionsMapProvider));
            _log = Throw.IfNullElseReturn(commandExecutorLog, nameof(commandExecutorLog));
            _historicalSessionLog = Throw.IfNullElseReturn(historicalSessionLog, nameof(historicalSessionLog));

            // Guid.Empty means no upload identifier has been recorded, and in that case a cancel
            // command skips the identifier check.
            _cancellableUpdateSessionCommand = Guid.Empty;
            _uploadSessionErrorLevel = UploadRemoveHistoricalSessionErrorLevel.None;

            // Starts signalled, so a cancel that arrives with no upload running does not block in
            // WaitOne.
            _cancellableCommandEvent = new System.Threading.ManualResetEvent(true);
        }

        public void Execute(IStateInTimeCommand command, ICancellationTokenSource cancellationTokenSource)
        {
            // If the source is not this concrete CancellationTokenSource type, the cast yields
            // null, and CancelOperation then returns without cancelling anything.
            var internalCancellationTokenSource = cancellationTokenSource as CancellationTokenSource;
            // Only the cancellation path sets this. A return inside a catch still runs the finally
            // block, and the flag keeps a cancelled command from reporting errors there.
            var throwingException = false;
            try
            {
                ExecuteCommand(command, internalCancellationTokenSource);
            }
            catch (OperationCanceledException)
            {
                throwingException = true;
                _log.CommandExecutingCanceled(command.UpdateCommandIdentificator, command.CommandName);
                return;
            }
            catch (Exception ex)
            {
                // The log decides whether the failure counts; if it does, CommonError is added to
                // the flags that the finally block reports.
                var fatalError = _log.CommandExecutingFailed(ex);
                if (fatalError)
                    _uploadSessionErrorLevel |= UploadRemoveHistoricalSessionErrorLevel.CommonError;

                return;
            }
            finally
            {
                if (!throwingException)
                {
                    // For example, with ContainerError and ItemWarning set, two messages come
                    // back, are joined with ";" and are put into the warning format string.
                    var errors = GetErrorLevelMessages(_uploadSessionErrorLevel);
                    if (errors.Any())
                    {
                        InvokeFailedCommandCallback(string.Format(Resources2.GetWarningText(), string.Join(";", errors)));
                    }
                }
            }
        }

        private void ExecuteCommand(IStateInTimeCommand command, CancellationTokenSource cancellationTokenSource)
        {
            _log.CommandExecutingStarted(command.UpdateCommandIdentificator, command.CommandName);
            Throw.IfNull(command, nameof(command));
            // Each command starts with no error flags, so flags from an earlier command are not
            // reported again.
            _uploadSessionErrorLevel = UploadRemoveHistoricalSessionErrorLevel.None;

            // This name selects the upload path. MessageFour selects cancellation, and any other
            // name is rejected.
            if (command.CommandName == SitConstants.Messages.MessageThree)
            {
                // Resetting here makes a concurrent CancelOperation block in WaitOne until the
                // finally block below sets the event again, even when the upload throws.
                _cancellableCommandEvent?.Reset();
                try
                {
                    // Stored so that a later cancel command can be checked against this
                    // identifier.
                    _cancellableUpdateSessionCommand = command.UpdateCommandIdentificator;
                    OnStartingCommandExecution?.Invoke(command.UpdateCommandIdentificator);

                    UploadHistoricalSessions(command, cancellationTokenSource.Token);
                }
                finally
                {
                    _cancellableCommandEvent?.Set();
                }
            }
            else if (command.CommandName == SitConstants.Messages.MessageFour)
            {
                // A cancel is accepted when no upload identifier is recorded or when the
                // identifiers match. With upload A recorded, cancel B throws, and Execute logs it
                // as a failure.
                if (!_cancellableUpdateSessionCommand.Equals(Guid.Empty) && command.UpdateCommandIdentificator != _cancellableUpdateSessionCommand)
                    throw new ArgumentException($"Parameter {nameof(command.UpdateCommandIdentificator)}: {command.UpdateCommandIdentificator} is wrong and History Upload operation in progress with id {_cancellableUpdateSessionCommand}.");

                CancelOperation(cancellationTokenSource);
            }
            else
            {
                // The thrown exception is caught in Execute, which logs it and may set
                // CommonError.
                throw new ArgumentException("Wrong command to execute. Command name: " + command.CommandName);
            }

            // Reached only when nothing was thrown. For an upload, that includes containers whose
            // errors were caught and flagged inside the loop.
            _log.CommandExecutingSucceded(command.UpdateCommandIdentificator, command.CommandName);
        }

        private void UploadHistoricalSessions(IStateInTimeCommand command, CancellationToken cancellationToken)
        {
            // An empty map fails the whole command before any container is processed.
            var sessionsMap = _sessionsMapProvider.Get();
            if (!sessionsMap.Any())
                throw new ArgumentException("Product sessions map is empty then nothing to upload");

            foreach (var container in command.ContainersSessions)
            {
                // The try block is per container, so a missing or failing container is logged and
                // the loop goes on. Only cancellation is rethrown, to abort every remaining
                // container.
                try
                {
                    if (!sessionsMap.ContainsKey(container.Key))
                        throw new ArgumentException($"Product sessions map does not contain container with identificator: {container.Key}");

                    var productContainer = sessionsMap[container.Key];
                    UploadHistoricalSessionsPerContainer(container.Key, container.Value, productContainer, cancellationToken);
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    var recoverableException = _log.CommandExecutingFailed(ex);
                    if (recoverableException)
                        _uploadSessionErrorLevel |= UploadRemoveHistoricalSessionErrorLevel.ContainerError;
                }
            }

            // If any container or item flag is set, the completed event is skipped. The finally
            // block in Execute then raises the failed event with those messages.
            if (_uploadSessionErrorLevel.HasErrorLevelFlag(UploadRemoveHistoricalSessionErrorLevel.ContainerError) || 
                _uploadSessionErrorLevel.HasErrorLevelFlag(UploadRemoveHistoricalSessionErrorLevel.ItemError) || 
                _uploadSessionErrorLevel.HasErrorLevelFlag(UploadRemoveHistoricalSessionErrorLevel.ItemWarning))
                return;

            InvokeCommandCompletedCallback(string.Empty);
        }

        /// <summary>
        /// Each of these helpers raises the finished event first and then the event for its
        /// specific outcome.
        /// </summary>
        private void InvokeCommandCompletedCallback(string completedMessage)
        {
            OnFinishedCommandExecution?.Invoke();
            OnCompletedCommand?.Invoke(completedMessage);
        }

        private void InvokeStoppedCommandCallback()
        {
            OnFinishedCommandExecution?.Invoke();
            OnStoppedCommand?.Invoke();
        }

        private void InvokeFailedCommandCallback(string failedMessage)
        {
            OnFinishedCommandExecution?.Invoke();
            OnFailedCommandExecution?.Invoke(failedMessage);
        }

        private void CancelOperation(ICancellationTokenSource cancellationTokenSource)
        {
            // A null source, which includes a source that failed the cast in Execute, cancels
            // nothing and raises no stopped event.
            if (cancellationTokenSource == null)
                return;

            // Cancelling first lets the upload loops stop. The WaitOne below then returns once the
            // upload's finally block has set the event; if no upload is running, the event is
            // already set and it returns at once.
            cancellationTokenSource.Cancel();

            // wait upload
            _cancellableCommandEvent?.WaitOne();

            // Raised only after any running upload has exited.
            InvokeStoppedCommandCallback();
        }

        private void UploadHistoricalSessionsPerContainer(ContainerKey containerKey, ContainerSessionsState clientContainer, 
            ContainerSessionsState productContainer, CancellationToken cancellationToken)
        {
            // Uploads are done before removals for the same container, and both use the same
            // token.
            UploadHistoricalSessions(containerKey, clientContainer, productContainer, cancellationToken);
            RemoveHistoricalSessions(containerKey, clientContainer, productContainer, cancellationToken);
        }

        private void UploadHistoricalSessions(ContainerKey containerKey, ContainerSessionsState clientContainer,
            ContainerSessionsState productContainer, CancellationToken cancellationToken)
        {
            // Walks the client's sessions, keyed by session start time, and checks the token
            // during enumeration.
            foreach (var session in clientContainer.HistoricalSessionsState.ToCancellableEnumerable(cancellationToken))
            {
                try
                {
                    // The zero session is never uploaded.
                    if (session.Key == productContainer.ZeroSessionDateTime)
                        continue;

                    // A client session that the product does not know is logged as a failed
                    // session, and the loop moves to the next one.
                    if (!productContainer.HistoricalSessionsState.ContainsKey(session.Key))
                        throw new ArgumentException($"Product container does not contain historical state of session. Session id: {session.Key.ToStringAttributeValue()}. Command executing will reboot session.");

                    // The session is uploaded only when the states differ and the client's state
                    // is Completed. For example, client Completed against product Sending is
                    // uploaded and then marked Uploaded.
                    if (productContainer.HistoricalSessionsState[session.Key] == session.Value)
                        continue;

                    if (session.Value != SessionState.Completed)
                        continue;

                    _historicalSessionLog.UploadingHistoricalSessionStarted(containerKey, session.Key);

                    OnHistoricalSessionUploadHandler?.Invoke(containerKey, session.Key, UploadHistoricalSessionHandler, cancellationToken);

                    _historicalSessionLog.UploadingHistoricalSessionSucceded(containerKey, session.Key);

                    // The state is written back only if the product map still holds this session.
                    if (productContainer.HistoricalSessionsState.ContainsKey(session.Key))
                    {
                        _sessionsMapProvider.UpdateHistoricalSessionState(containerKey, session.Key, SessionState.Uploaded);
                    }
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    // The log's return value decides whether this session failure raises
                    // ContainerError.
                    var containerLevelError = _historicalSessionLog.UploadingHistoricalSessionFailed(containerKey, session.Key, ex);
                    if (containerLevelError)
                        _uploadSessionErrorLevel |= UploadRemoveHistoricalSessionErrorLevel.ContainerError;
                }
            }
        }

        /// <summary>
        /// When the log reports the status as recoverable, Warning sets ItemWarning and Error sets
        /// ItemError. Any other level changes no flags.
        /// </summary>
        private void UploadHistoricalSessionHandler(ItemKey itemKey, DateTime sessionStartDate, StatusLevel level, Exception exception)
        {
            var isRecoverableStatus = _historicalSessionLog.UploadingItemHistoricalSessionFailed(itemKey, sessionStartDate, level, exception);
            if (isRecoverableStatus)
                switch (level)
                {
                    case StatusLevel.Warning:
                        {
                            _uploadSessionErrorLevel |= UploadRemoveHistoricalSessionErrorLevel.ItemWarning;
                            break;
                        }
                    case StatusLevel.Error:
                        {
                            _uploadSessionErrorLevel |= UploadRemoveHistoricalSessionErrorLevel.ItemError;
                            break;
                        }
                }
            return;
        }

        private void RemoveHistoricalSessions(ContainerKey containerKey, ContainerSessionsState clientContainer, ContainerSessionsState productContainer, 
            CancellationToken cancellationToken)
        {
            // Walks the product's sessions this time, so it finds sessions that the client has
            // dropped.
            foreach (var session in productContainer.HistoricalSessionsState.ToCancellableEnumerable(cancellationToken))
            {
                try
                {
                    if (session.Key == productContainer.ZeroSessionDateTime)
                        continue;

                    // Only sessions missing from the client, completed and not the zero session
                    // are removed, and each is then marked Sending in the map.
                    if (clientContainer.HistoricalSessionsState.ContainsKey(session.Key))
                        continue;

                    if (session.Value != SessionState.Completed)
                        continue;

                    _historicalSessionLog.RemovingHistoricalSessionStarted(containerKey, session.Key);

                    OnHistoricalSessionRemoveHandler.Invoke(containerKey, session.Key, cancellationToken);

                    _historicalSessionLog.RemovingHistoricalSessionSucceded(containerKey, session.Key);

                    _sessionsMapProvider.UpdateHistoricalSessionState(containerKey, session.Key, SessionState.Sending);
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    // As in the upload loop, the log's answer decides whether ContainerError is
                    // set.
                    var containerLevelError = _historicalSessionLog.RemoveHistoricalSessionFailed(containerKey, session.Key, ex);
                    if (containerLevelError)
                        _uploadSessionErrorLevel |= UploadRemoveHistoricalSessionErrorLevel.ContainerError;
                }
            }
        }

        /// <summary>
        /// Messages are added in a fixed order: container error, item warning, item error, then
        /// common error.
        /// </summary>
        private List<string> GetErrorLevelMessages(UploadRemoveHistoricalSessionErrorLevel error)
        {
            var list = new List<string>();
            if (error.HasErrorLevelFlag(UploadRemoveHistoricalSessionErrorLevel.ContainerError))
                list.Add(_messages[UploadRemoveHistoricalSessionErrorLevel.ContainerError]);
            
            if (error.HasErrorLevelFlag(UploadRemoveHistoricalSessionErrorLevel.ItemWarning))
                list.Add(_messages[UploadRemoveHistoricalSessionErrorLevel.ItemWarning]);
            
            if (error.HasErrorLevelFlag(UploadRemoveHistoricalSessionErrorLevel.ItemError))
                list.Add(_messages[UploadRemoveHistoricalSessionErrorLevel.ItemError]);
            
            if (error.HasErrorLevelFlag(UploadRemoveHistoricalSessionErrorLevel.CommonError))
                list.Add(_messages[UploadRemoveHistoricalSessionErrorLevel.CommonError]);

            return list;
        }

        /// <summary>
        /// Maps each error flag to the text that goes into the failed-command message.
        /// </summary>
        private readonly Dictionary<UploadRemoveHistoricalSessionErrorLevel, string> _messages =
            new Dictionary<UploadRemoveHistoricalSessionErrorLevel, string>() {
                { UploadRemoveHistoricalSessionErrorLevel.CommonWarning, "General error." },
                { UploadRemoveHistoricalSessionErrorLevel.CommonError, "Critical error." },
                { UploadRemoveHistoricalSessionErrorLevel.ContainerWarning, "Container error." },
                { UploadRemoveHistoricalSessionErrorLevel.ContainerError, "Critical container error." },
                { UploadRemoveHistoricalSessionErrorLevel.ItemWarning, "Item error. Some data was not uploaded." },
                { UploadRemoveHistoricalSessionErrorLevel.ItemError, "Critical item error. Some data was not uploaded." }
            };

        /// <summary>
        /// Signalled when no upload is running and reset while one is.
        /// </summary>
        readonly System.Threading.ManualResetEvent _cancellableCommandEvent;

        readonly ICommandExecutorLog _log;

        readonly IHistoricalSessionUploadRemoveLog _historicalSessionLog;

        readonly IContainerSessionsMapProvider _sessionsMapProvider;

        /// <summary>
        /// Identifier of the most recent upload command, used to check cancel commands.
        /// </summary>
        Guid _cancellableUpdateSessionCommand;

        /// <summary>
        /// Bit flags shared by the upload, remove, item-callback and Execute paths.
        /// </summary>
        UploadRemoveHistoricalSessionErrorLevel _uploadSessionErrorLevel;

        public void Dispose()
        {
            _cancellableCommandEvent?.Dispose();
        }
    }

    public static class Extensions
    {
        /// <summary>
        /// True when current and value share any bit. With a value of several flags, any single
        /// overlapping flag is enough.
        /// </summary>
        public static bool HasErrorLevelFlag(this UploadRemoveHistoricalSessionErrorLevel current, UploadRemoveHistoricalSessionErrorLevel value)
        {
            return (current & value) != 0;
        }
    }
}
