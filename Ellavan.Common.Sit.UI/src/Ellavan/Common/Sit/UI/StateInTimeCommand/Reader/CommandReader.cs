/*
 * Reads, for one audited system, the command state and the pending update command that are kept in
 * the config server. ReadCommandState parses the state attribute on the system's child node under
 * a fixed root, which is the same attribute CommandStateWriter sets. ReadUpdateCommand builds a
 * command from a separate node found by path. For one command name it also reads container
 * sessions through a SessionStateReader built with the same system id and provider.
 */
using Ellavan.AuditCore;
using Ellavan.Common.Sit.LockPolicy;
using Ellavan.Common.Sit.Provider;
using Ellavan.Common.Sit.UI.SessionsState.Reader;
using System;

namespace Ellavan.Common.Sit.UI.StateInTimeCommand.Reader
{
    public class CommandReader : ICommandReader
    {
        private readonly IProvider<IConfigServer> _configServerProvider;
        private readonly string _auditedSystemId;
        /// <summary>
        /// Built once in the constructor with the same system id, provider and lock policy, and
        /// used only when an update command carries container sessions.
        /// </summary>
        private readonly SessionStateReader _sessionsStateReader;

        public CommandReader(IProvider<IConfigServer> configServerProvider, string auditedSystemId, ILockPolicy lockPolicy)
        {
            _configServerProvider = Throw.IfNullElseReturn(configServerProvider, Messages.CommandReaderConfigServerProvider_Exception_ParameterCannotBeNull);
            _auditedSystemId = Throw.IfNullOrEmptyElseReturn(auditedSystemId, Messages.SitReaderAuditedSystemId_Exception_NotNullOrEmpty);
            _sessionsStateReader = new SessionStateReader(auditedSystemId, configServerProvider, lockPolicy);
        }

        private string GetCommandPath()
        {
            return SitStatusNodePathAccessor.UpdateSitCommandNodePath(_auditedSystemId);
        }

        public CommandState ReadCommandState()
        {
            string stateValue = null;

            // The child node is looked up by system id and added when absent, so the attribute
            // lookup always has a node to work on, even before any state was written.
            using (IACNode rootNode = _configServerProvider.Get().RetrieveByPath(SitConstants.NodeStrings.SecondaryLabel))
            using (IACNode sitChildNode = rootNode.CheckChildByName(_auditedSystemId) ?? rootNode.AddChild(_auditedSystemId))
            {
                var stateValueFromStore = sitChildNode.CheckAttribute(SitConstants.NodeStrings.PathStrings.PathSeparator)?.GetString();
                stateValue = stateValue ?? stateValueFromStore;

                // A missing attribute leaves stateValue null, so Enum.TryParse fails and None is
                // returned, as it is for any text that is not a CommandState name.
                if (Enum.TryParse(stateValue, out CommandState commandState))
                {
                    return commandState;
                }
                else
                {
                    return CommandState.None;
                }
            }
        }

        public IStateInTimeCommand ReadUpdateCommand()
        {
            using (IACNode iacNode = GetSitCommandNodeIfExists())
            {
                // Returns null when no command node exists at the path, and the node is disposed
                // once the command is built.
                return iacNode != null ? GetUpdateCommandOnly(iacNode) : null;
            }
        }

        private IStateInTimeCommand GetUpdateCommandOnly(IACNode iacNode)
        {
            var commandsValue = iacNode.CheckAttribute(SitConstants.Messages.MessageOne)?.GetString();
            var nameValue = iacNode.CheckAttribute(SitConstants.Messages.MessageTwo)?.GetString();

            // The identifier and the name must both be present; a node that holds only one of them
            // is rejected.
            if (commandsValue == null || nameValue == null)
            {
                throw new ArgumentException(Messages.StateInTimeCommandReader_MissingHungSitCommandbutItDoesntExist_ExceptionThrown);
            }

            // new Guid throws FormatException when the stored identifier is not valid Guid text.
            var sitCommand = new StateInTimeCommand
            {
                UpdateCommandIdentificator = new Guid(commandsValue),
                CommandName = nameValue
            };

            // Sessions are read from the same node only for this one command name; any other
            // command is returned with an empty dictionary.
            if (nameValue == SitConstants.Messages.MessageThree)
            {
                sitCommand.ContainersSessions.AddRange(_sessionsStateReader.ReadContainersSessions(iacNode));
            }

            return sitCommand;
        }

        private IACNode GetSitCommandNodeIfExists()
        {
            return _configServerProvider.Get().RetrieveByPathIfExists(GetCommandPath());
        }
    }
}
