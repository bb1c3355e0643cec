using Ellavan.Common.SitLib.Upload.Importer;

namespace Ellavan.Common.Sit.Database
{
    // The assembly's plain resource strings, written from their callers (the generated resource
    // classes are not in the tree).
    internal static class Strings
    {
        internal const string SessionNotFoundExceptionFmt = "Historical session {0} is not found in the container sessions.";
        internal const string ConnectionStringAppNameParameterValue = ConnectionStringBuilder.ApplicationName;
        internal const string NoSqlServerExceptionMessage = "SQL Server database";
    }

    internal static class Resources
    {
        internal const string DatabaseContextLockProvider_DatabaseContextLockProvider_CommonConfigurationProvider = "commonConfigurationProvider";
        internal const string DatabaseContextLockProvider_DatabaseContextLockProvider_OperationToLockStatusMap = "operationToLockStatusMap";
        internal const string DatabaseContextLockProvider_DatabaseContextLockProvider_ContextToLockPolicyMap = "contextToLockPolicyMap";
        internal const string ImpersonationTokenProviderWithCancellation_CancelByDispoalMessage = "The impersonation token provider was disposed: the operation is cancelled.";
    }
}
