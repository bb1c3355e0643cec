// The resource strings of Ellavan.Common.Messaging, written from their callers (the generated
// resource class is not in the tree). The names of the nodes and attributes a reply carries are
// the ones the client (Client/ClientSession.cs) reads: "State", "CANCEL", and the names it takes
// from the hidden string table (StringResources), so that service and client agree on the wire.
internal static class Resources
{
    internal static class Common
    {
        internal static class Messaging
        {
            internal static readonly string ResponseStatusAttribute = "State";

            internal static class Response
            {
                internal static readonly string ResponseArrayElementName = "Response";
            }

            internal static class Gzip
            {
                internal static readonly string SessionGuidNode = StringResources.GetString(-489069909);
            }

            internal static class DefaultResponse
            {
                internal static readonly string ErrorNodeName = StringResources.GetString(-489069872);
                internal static readonly string ResultErrorCodeAttrName = StringResources.GetString(-489069888);
                internal static readonly string ResultMessageAttrName = StringResources.GetString(-489069840);
                internal const string AddedDataTraceMessage = "Added data node {0} to the response";
            }

            internal static class Session
            {
                internal const string SessionToStringFormat = "Session {0} created {1}";
            }

            internal static class TransportMessageDispatcher
            {
                internal static readonly string SessionNodeName = StringResources.GetString(-489069899);
                internal const string Cancel = "CANCEL";
                internal const string DispatcheMaximumValuesTraceMessage = "Message dispatcher settings:";
                internal const string MaxConcurencyTraceMessage = "Maximum concurrent operations: {0}";
                internal const string SessionExpirationTimeTraceMessage = "Session expiration time: {0} seconds";
                internal const string ProcessingMessageTraceMessage = "Processing message";
                internal const string Locatingsession = "Locating session {0}";
                internal const string CreatingHandler = "Creating handler for command {0}";
                internal const string SchedulingCommand = "Scheduling command";
                internal const string UnhandledErrorWhileExecutingCommand = "Unhandled error while executing command {0}: {1}";
                internal const string UnableToCancelCommandWarningMessage = "Unable to cancel the command of session {0}: {1}";
                internal const string UnableToDisposeWrapperWarningmessage = "Unable to dispose the command of session {0}: {1}";
                internal const string ClosingSessionTraceMessage = "Closing session {0}, last accessed {1}";
                internal const string UnableToCloseSessionWarningMessage = "Unable to close session {0}: {1}";
                internal const string UnableToDeleteExpiredSessionsWarningMessage = "Unable to delete expired sessions: {0}";
            }
        }

        internal static class Services
        {
            internal static class Threading
            {
                internal static class AsyncTaskRunner
                {
                    internal const string ActionCannotBeNul = "action";
                    internal const string RunnerAlreadyRunning = "The runner is already running.";
                    internal const string ArgumentCannotNulString = "runners";
                }
            }
        }
    }
}
