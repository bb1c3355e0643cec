/*
 * Stores the settings for a database operator that retries on deadlock and builds a new
 * RetryingDatabaseOperator on each Create call. The public constructor first chains to the private
 * one, which sets provider and connection string. It then fills in both timeouts, the shared
 * DeadlockRetryHelper and the cancellation token.
 */
using Ellavan.Common.SitLib.Utils;

namespace Ellavan.Common.SitLib.Upload.DataBase
{
    /// <summary>
    /// Класс для создания объекта DatabaseOperator для записи в базу данных
    /// </summary>
    public class DatabaseOperatorWithRetryCreationPolicy : ICreationPolicy<IDatabaseOperator>
    {
        private string _provider;
        private string _connectionString;
        private int _connectionTimeout;
        private int _operationTimeout;
        private DeadlockRetryHelper _retryHelper;
        private ICancellationToken _ct;

        public DatabaseOperatorWithRetryCreationPolicy(string sProvider, string sConnectionString, int connectionTimeout, int operationTimeout, DeadlockRetryHelper retryHelper, ICancellationToken ct)
            : this(sProvider, sConnectionString)
        {
            _connectionTimeout = connectionTimeout;
            _operationTimeout = operationTimeout;
            _retryHelper = retryHelper;
            _ct = ct;
        }
        private DatabaseOperatorWithRetryCreationPolicy(string sProvider, string sConnectionString)
        {
            _provider = sProvider;
            _connectionString = sConnectionString;
        }

        public IDatabaseOperator Create()
        {
            // Each operator created here gets the same helper and token instances; only the
            // operator object itself is new on every call.
            return new RetryingDatabaseOperator(_provider, _connectionString, _connectionTimeout, _operationTimeout, _retryHelper, _ct);
        }

    }
}
