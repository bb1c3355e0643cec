using System;

namespace Ellavan.O365.Teams.SIT.Database
{
    /// <summary>
    /// Timeouts of the state-in-time database (DbSessionManager): ten minutes for a command, one day
    /// for a bulk upload, the defaults of the product's other state-in-time uploads (067
    /// DbConnectionConfiguration).
    /// </summary>
    public static class DBConstants
    {
        public static class ConnectionTimeoutSettings
        {
            public static readonly TimeSpan ConnectionTimeout = TimeSpan.FromSeconds(600);
            public static readonly TimeSpan OperationTimeout = TimeSpan.FromSeconds(86400);
        }
    }

    /// <summary>
    /// Explanations of failures the stored procedures report through their result (DbOperator).
    /// </summary>
    public static class ErrorMessages
    {
        public const string ERROR_CREATING_OR_UPDATING_ZERO_SESSION = "The database did not create or update the zero session.";
    }
}
