/*
 * Maps command names to handler factories and resolves an incoming command to a new handler, or to
 * a response handler through the base class. Both lookups reject names that are not registered by
 * throwing an ArgumentException that carries the name. The table is filled once in the constructor
 * and is not changed afterwards.
 */
using System;
using System.Collections.Generic;
using Ellavan.Common.Messaging;

namespace Ellavan.O365.AzureStateInTimeDataProvider.CoreTransport
{
    public class StateInTimeCommandFactory : CommandHandlerCreator
    {
        /// <summary>
        /// Lookups ignore case, so "getteams" resolves the same as "GetTeams". Each entry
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
            // Dictionary.Add throws on a repeated key, and the comparer ignores case, so a second
            // entry that differs only in case would make the constructor fail.
            commandHandlerFuncs.Add("DropExpiredSessions", () => new DefaultCommandHandler());
            commandHandlerFuncs.Add("GetAzureSessions", () => new SecondCommandHandler());
            commandHandlerFuncs.Add("GetTeams", () => new TeamsCommandHandler());
            commandHandlerFuncs.Add("SnapshotCollectionStart", () => new ThirdCommandHandler());
            commandHandlerFuncs.Add("GetEnabledUsersCount", () => new UserCountCommandHandler());
            commandHandlerFuncs.Add("GetUsageInfo", () => new StartCommandHandler());
            commandHandlerFuncs.Add("ContainerCollectionStart", () => new StopCommandHandler());
            commandHandlerFuncs.Add("ContainerCollectionContinue", () => new ScanCommandHandler());
            // The two collect commands share one handler type but get separate instances on each
            // call.
            commandHandlerFuncs.Add("CollectAzureSnapshot", () => new SingleInstanceCommandHandler());
            commandHandlerFuncs.Add("CollectTeamsSnapshot", () => new SingleInstanceCommandHandler());
            commandHandlerFuncs.Add("GetAzureSnapshotCollectionResult", () => new CommonSettingsCommandHandler());
            commandHandlerFuncs.Add("GetTeamsSnapshotCollectionResult", () => new CommonSettingsCommandHandler());
            commandHandlerFuncs.Add("CheckItemDuplicate", () => new FallbackCommandHandler());
        }

        public override CommandHandler CreateCommandHandler(Command command)
        {
            Func<CommandHandler> retFunc;
            // When the name is missing, the helper below always throws. Because of that, retFunc()
            // on the next line only runs after a successful lookup.
            if (!commandHandlerFuncs.TryGetValue(command.Name, out retFunc))
            {
                ThrowUnknownCommandException(ref command);
            }
            return retFunc();
        }

        public override Response CreateResponseHandler(Command command)
        {
            Func<CommandHandler> retFunc;
            // The name is checked against the same table only to reject unknown commands; the
            // factory it finds is not used, and the response comes from the base implementation.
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
