/*
 * Records the progress of one state-in-time command for an audited system as attributes on that
 * system's child node in the config server, and periodically stamps the same node with the current
 * time. CommandStarted fixes the current command id; Completed, Failed and Stopped write their
 * state and then clear that id, and a state write made while no id is held is skipped. Every write
 * takes the same lock, retrieves or creates the child node, sets attributes and stores the node in
 * Update mode.
 */
using Ellavan.AuditCore;
using Ellavan.Common.Sit.Cancellation;
using Ellavan.Common.Sit.LockPolicy;
using Ellavan.Common.Sit.Provider;
using Ellavan.Common.Sit.ThreadExecutor;
using Ellavan.Common.Sit.UI.ExtensionsAndHelpers;
using System;

namespace Ellavan.Common.Sit.UI.StateInTimeCommand.Writer
{
    public class CommandStateWriter : ThreadPeriodicalExecutor, ICommandStateWriter
    {
        private readonly IProvider<IConfigServer> _configServerProvider;
        private readonly string _auditedSystemId;
        /// <summary>
        /// Guid.Empty means no command is in progress, and CommandStateChanged writes nothing while
        /// it holds that value.
        /// </summary>
        private Guid _currentCommandGuid;

        private readonly IUpdateStatusDateTimeLog _updateStatusDateTime;

        private readonly ILockPolicy _writerLock;

        public CommandStateWriter(string auditedSystemId, IProvider<IConfigServer> configServerProvider, IUpdateStatusDateTimeLog updateStatusDateTime, ILockPolicy writerLock) :
            base(TimeSpan.FromMinutes(1), TimeSpan.FromSeconds(10), updateStatusDateTime.UpdatingStatusDateTimeFailed)
        {
            _writerLock = Throw.IfNullElseReturn(writerLock, Messages.StateInTimeCommandWriter_WriterLock_Exception_ParameterCannotBeNull);
            _updateStatusDateTime = Throw.IfNullElseReturn(updateStatusDateTime, Messages.StateInTimeCommandWriter_UpdateStatusDateTime_Exception_ParameterCannotBeNull);
            _auditedSystemId = Throw.IfNullOrEmptyElseReturn(auditedSystemId, Messages.SitReaderAuditedSystemId_Exception_NotNullOrEmpty);
            _configServerProvider = Throw.IfNullElseReturn(configServerProvider, Messages.CommandReaderConfigServerProvider_Exception_ParameterCannotBeNull);
            _currentCommandGuid = Guid.Empty;
        }

        /// <summary>
        /// Each run writes the current time; cancellation and any other exception are reported to
        /// the status log and are not rethrown from this method.
        /// </summary>
        protected override void OperationCore(ICancellationToken cancellationToken)
        {
            try
            {
                _updateStatusDateTime.UpdatingStatusDateTimeStarted();                   //log
                UpdateStateDateTime();
                _updateStatusDateTime.UpdatingStatusDateTimeSucceded();                  //log
            }
            catch (OperationCanceledException)
            {
                _updateStatusDateTime.UpdatingStatusDateTimeCanceled();                  //log
            }
            catch (Exception ex)
            {
                _updateStatusDateTime.UpdatingStatusDateTimeFailed(ex);                  //log
            }
        }

        public void ResetPreviousCommandIfNeeded(CommandState commandState)
        {
            // Only the two in-progress states are reset. For example, a RunInProgress left from an
            // earlier run becomes Stopped with fresh info text, and any other state is left
            // untouched. The held command id is neither checked nor changed here.
            if (commandState == CommandState.RunInProgress || commandState == CommandState.StopInProgress)
            {
                using (new AutoLock(_writerLock))
                using (var rootNode = _configServerProvider.Get().RetrieveByPath(SitConstants.NodeStrings.SecondaryLabel))
                using (var sitChildNode = rootNode.CheckChildByName(_auditedSystemId) ?? rootNode.AddChild(_auditedSystemId))
                {
                    sitChildNode.SetAttribute(SitConstants.NodeStrings.PathStrings.PathSeparator, CommandState.Stopped.ToString());
                    sitChildNode.SetAttribute(SitConstants.NodeStrings.PathStrings.PathSecondary, Resources2.GetInfoText());
                    _configServerProvider.Get().Store(sitChildNode, EnumStoreMode.Update);
                }

                Force();
            }
        }

        public void CommandStarted(Guid commandGuid)
        {
            // Starting the same id again is accepted, but starting B while A is held throws and
            // leaves A as the current command.
            if (!_currentCommandGuid.Equals(Guid.Empty) && !_currentCommandGuid.Equals(commandGuid))
            {
                throw new ArgumentException(string.Format(Messages.StateInTimeCommandWriter_NewCommand_Exception, commandGuid) +
                    string.Format(Messages.StateInTimeCommandWriter_NewCommand_Exception_CommandInProgress, _currentCommandGuid));
            }

            // The id must be set before CommandStateChanged runs, because that method skips the
            // write while the id is empty.
            _currentCommandGuid = commandGuid;
            CommandStateChanged(CommandState.RunInProgress, string.Empty);
        }

        public void CommandCompleted(string description)
        {
            // The state is written before the id is cleared; in the reverse order
            // CommandStateChanged would see Guid.Empty and store nothing.
            CommandStateChanged(CommandState.Completed, description);
            CleanCurrentCommandGuid();
        }

        public void CommandFailed(string description)
        {
            CommandStateChanged(CommandState.Failed, description);
            CleanCurrentCommandGuid();
        }

        public void CommandStopped()
        {
            CommandStateChanged(CommandState.Stopped, string.Empty);
            CleanCurrentCommandGuid();
        }

        private void CommandStateChanged(CommandState commandState, string information)
        {
            // With no command held, for example when CommandStopped is called a second time,
            // nothing is written and Force is not called.
            if (_currentCommandGuid.Equals(Guid.Empty))
            {
                return;
            }

            using (new AutoLock(_writerLock))
            using (var rootNode = _configServerProvider.Get().RetrieveByPath(SitConstants.NodeStrings.SecondaryLabel))
            using (var sitChildNode = rootNode.CheckChildByName(_auditedSystemId) ?? rootNode.AddChild(_auditedSystemId))
            {
                // The id, state text and description are set together and stored in one Update,
                // inside the same lock as the timestamp write.
                sitChildNode.SetAttribute(SitConstants.NodeStrings.PathStrings.PathExtension, _currentCommandGuid);
                sitChildNode.SetAttribute(SitConstants.NodeStrings.PathStrings.PathSeparator, commandState.ToString());
                sitChildNode.SetAttribute(SitConstants.NodeStrings.PathStrings.PathSecondary, information);
                _configServerProvider.Get().Store(sitChildNode, EnumStoreMode.Update);
            }

            Force();
        }

        private void UpdateStateDateTime()
        {
            using (new AutoLock(_writerLock))
            using (var rootNode = _configServerProvider.Get().RetrieveByPath(SitConstants.NodeStrings.SecondaryLabel))
            using (var sitChildNode = rootNode.CheckChildByName(_auditedSystemId) ?? rootNode.AddChild(_auditedSystemId))
            {
                // Only the time attribute is set here, and the command attributes on the node keep
                // their values.
                sitChildNode.SetAttribute(SitConstants.NodeStrings.PathStrings.PathRoot, DateTime.Now.ToStringAttributeValue());
                _configServerProvider.Get().Store(sitChildNode, EnumStoreMode.Update);
            }
        }

        private void CleanCurrentCommandGuid()
        {
            _currentCommandGuid = Guid.Empty;
        }
    }
}
