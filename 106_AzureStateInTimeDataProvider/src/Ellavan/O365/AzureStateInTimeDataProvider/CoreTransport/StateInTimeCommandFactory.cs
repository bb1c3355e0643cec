using System;
using System.Collections.Generic;
using Ellavan.Common.Messaging;

namespace Ellavan.O365.AzureStateInTimeDataProvider.CoreTransport
{
    public class StateInTimeCommandFactory : CommandHandlerCreator
    {
        /// <summary>
        /// Lookups ignore case, so "processstart" resolves the same as "ProcessStart". Each entry
        /// is a factory, giving every call a fresh handler.
        /// </summary>
        private readonly Dictionary<string, Func<CommandHandler>> commandHandlerFuncs =
            new Dictionary<string, Func<CommandHandler>>(StringComparer.OrdinalIgnoreCase);

        public StateInTimeCommandFactory()
        {
            RegisterCommandHandlerFunctions();
        }

        private void RegisterCommandHandlerFunctions()
        {
            RegisterSnapshotCollection();
        }

        private void RegisterSnapshotCollection()
        {
            // Add throws on a duplicate key, so each command name must be registered only once or
            // construction fails.
            commandHandlerFuncs.Add("DropExpiredSessions", () => new DefaultCommandHandler());
            commandHandlerFuncs.Add("ProcessStart", () => new SecondCommandHandler());
            commandHandlerFuncs.Add("ProcessStop", () => new TeamsCommandHandler());
            commandHandlerFuncs.Add("SnapshotCollectionStart", () => new ThirdCommandHandler());
            commandHandlerFuncs.Add("SnapshotCollectionContinue", () => new UserCountCommandHandler());
            commandHandlerFuncs.Add("SnapshotCollectionStop", () => new StartCommandHandler());
            commandHandlerFuncs.Add("ContainerCollectionStart", () => new StopCommandHandler());
            commandHandlerFuncs.Add("ContainerCollectionContinue", () => new ScanCommandHandler());
            // Two command names may share one handler type; each name still gets its own entry.
            commandHandlerFuncs.Add("ContainerCollectionStop", () => new SingleInstanceCommandHandler());
            commandHandlerFuncs.Add("LoadRemainingRecords", () => new SingleInstanceCommandHandler());
            commandHandlerFuncs.Add("DirectoryObjectCollectionStart", () => new CommonSettingsCommandHandler());
            commandHandlerFuncs.Add("DirectoryObjectCollectionContinue", () => new CommonSettingsCommandHandler());
            commandHandlerFuncs.Add("ErrorCollect", () => new FallbackCommandHandler());
        }

        public override CommandHandler CreateCommandHandler(Command command)
        {
            Func<CommandHandler> retFunc;
            // An unregistered or differently spelled name throws ArgumentException before any
            // handler is created.
            if (!commandHandlerFuncs.TryGetValue(command.Name, out retFunc))
            {
                ThrowUnknownCommandException(ref command);
            }
            // Reached only after a successful lookup, because the throw above prevents a null
            // retFunc from being invoked.
            return retFunc();
        }

        public override Response CreateResponseHandler(Command command)
        {
            Func<CommandHandler> retFunc;
            // The lookup here only validates the name; the response handler itself comes from the
            // base class.
            if (!commandHandlerFuncs.TryGetValue(command.Name, out retFunc))
            {
                ThrowUnknownCommandException(ref command);
            }

            return base.CreateResponseHandler(command);
        }

        private void ThrowUnknownCommandException(ref Command command)
        {
            throw new ArgumentException("Unknown Command: " + command.Name);
        }
    }
}
