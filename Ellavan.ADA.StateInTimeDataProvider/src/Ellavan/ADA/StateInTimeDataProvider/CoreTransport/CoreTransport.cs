// Written from their callers (CommandParametersReader, SessionDatesCommandHandler, SessionInfoFactory,
// StateInTimeStorageManager). The broker service name and the command name are hidden in the product
// and not in the tree: as with the string-decoder stand-in, each holds its own name as text.
using System;
using System.IO;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common.Messaging;
using Ellavan.CoreTransport.Services;

namespace Ellavan.ADA.StateInTimeDataProvider.CoreTransport
{
    public class CommandParametersContainer
    {
        /// <summary>The serialized SessionsCookie.</summary>
        public byte[] Cookie { get; set; }

        public CommonContainerConfiguration CommonContainerConfiguration { get; set; }
    }

    public sealed class SessionId
    {
        public SessionId(Guid id)
        {
            Id = id;
        }

        public Guid Id { get; }
    }

    public sealed class SessionInfo
    {
        public SessionInfo(SessionId id, DateTime registered)
        {
            Id = id;
            Registered = registered;
        }

        public SessionId Id { get; }

        public DateTime Registered { get; }
    }

    /// <summary>
    /// The SiT provider's broker service: answers the session dates command.
    /// </summary>
    public class CoreTransportFlow : CoreServiceBase
    {
        public const string ServiceName = "ServiceName";
        public const string SessionDatesCommandName = "SessionDatesCommandName";

        public CoreTransportFlow()
            : base(ServiceName, new CommandHandlerFactory(), Path.Combine(AppDomain.CurrentDomain.BaseDirectory ?? string.Empty, "AgentSettings.xml"))
        {
        }

        private sealed class CommandHandlerFactory : CommandHandlerCreator
        {
            public override CommandHandler CreateCommandHandler(Command command)
            {
                if (!string.Equals(command.Name, SessionDatesCommandName, StringComparison.OrdinalIgnoreCase))
                {
                    throw new ArgumentException("Not supported command: " + command.Name);
                }
                return new SessionDatesCommandHandler();
            }
        }
    }
}
