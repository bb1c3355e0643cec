/*
 * Holds one state-in-time command as read from the config server: its identifier, its name and its
 * sessions per container.
 */
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.UI.SessionsState;
using System;
using System.Collections.Generic;

namespace Ellavan.Common.Sit.UI.StateInTimeCommand
{
    public class StateInTimeCommand : IStateInTimeCommand
    {
        /// <summary>
        /// Stays Guid.Empty until a reader sets it.
        /// </summary>
        private Guid _updateCommandIdentificator;
        private string _commandName;
        private IDictionary<ContainerKey, ContainerSessionsStateExtended> _containersSessions;

        public StateInTimeCommand()
        {
            // The dictionary starts empty so a reader can add container sessions without a null
            // check; the setter can still replace it, and it accepts null.
            _containersSessions = new Dictionary<ContainerKey, ContainerSessionsStateExtended>();
        }

        public Guid UpdateCommandIdentificator
        {
            get { return _updateCommandIdentificator; }
            set { _updateCommandIdentificator = value; }
        }

        public string CommandName
        {
            get
            {
                return _commandName;
            }
            set
            {
                _commandName = value;
            }
        }

        public IDictionary<ContainerKey, ContainerSessionsStateExtended> ContainersSessions
        {
            get { return _containersSessions; }
            set { _containersSessions = value; }
        }
    }
}
