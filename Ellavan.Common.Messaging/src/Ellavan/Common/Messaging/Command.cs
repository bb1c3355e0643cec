using System;
using System.Collections.ObjectModel;
using Ellavan.AuditCore;

namespace Ellavan.Common.Messaging
{
    /// <summary>
    /// A named request with ordered parameters. It is built from a request node and handed to a
    /// CommandHandler.
    /// </summary>
    public class Command
    {
        private string _name;

        /// <summary>
        /// Gets or sets the Command Name
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        private readonly Collection<CommandParameter> _parameters = new Collection<CommandParameter>();

        /// <summary>
        /// Gets the command parameters
        /// </summary>
        public Collection<CommandParameter> Parameters
        {
            get
            {
                return _parameters;
            }
        }

        /// <summary>
        /// A span of -1 milliseconds, so a command with no timeout set waits for its result without
        /// limit.
        /// </summary>
        private TimeSpan _commandTimeout = new TimeSpan(0, 0, 0, 0, -1); // same as Timeout.Infinite

        /// <summary>
        /// The amount of time that a process should spend running a command before timing out. 
        /// </summary>
        public TimeSpan CommandTimeout
        {
            get
            {
                return _commandTimeout;
            }
            set
            {
                _commandTimeout = value;
            }
        }
    }
}
