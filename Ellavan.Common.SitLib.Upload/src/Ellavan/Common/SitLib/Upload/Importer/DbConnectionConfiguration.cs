/*
 * Holds mutable database settings for an import. The constructor sets the defaults. CommonImport
 * reads the connection string, both timeouts and the deadlock retry settings when it builds its
 * retrying database operator. The setters do no validation, so the values reach that operator
 * exactly as assigned.
 */
using Ellavan.Common.SitLib.Upload.DataBase;
using System;

namespace Ellavan.Common.SitLib.Upload.Importer
{
    public class DbConnectionConfiguration
    {
        /// <summary>
        /// Has no default and stays null until it is set. CommonImport passes it unchanged to the
        /// database operator factory.
        /// </summary>
        string connectionString;
        int connectionTimeout;
        int operationTimeout;
        DeadlockRetryConfiguration deadlockRetryConfiguration;
        ConstraintCheck bulkInsertConstraintCheckMode;

        /// <summary>
        /// Takes an action to run. It stays null unless assigned, and nothing in this class invokes
        /// it.
        /// </summary>
        Action<Action> impersonationContextRunner;

        public DbConnectionConfiguration()
        {
            // Defaults of 600 and 86400 are passed as-is as the connection and operation timeouts.
            // The constraint check mode starts at Auto, and a fresh DeadlockRetryConfiguration is
            // created so RetryPolicy never gets null unless a caller sets it.
            ConnectionTimeout = 600;
            OperationTimeout = 86400;
            BulkInsertConstraintCheckMode = ConstraintCheck.Auto;
            DeadlockRetryConfiguration = new DeadlockRetryConfiguration();
        }

        public string ConnectionString
        {
            get
            {
                return connectionString;
            }
            set
            {
                connectionString = value;
            }
        }

        public int ConnectionTimeout
        {
            get
            {
                return connectionTimeout;
            }
            set
            {
                connectionTimeout = value;
            }
        }

        public int OperationTimeout
        {
            get
            {
                return operationTimeout;
            }
            set
            {
                operationTimeout = value;
            }
        }


        public DeadlockRetryConfiguration DeadlockRetryConfiguration
        {
            get
            {
                return deadlockRetryConfiguration;
            }

            set
            {
                deadlockRetryConfiguration = value;
            }
        }

        public ConstraintCheck BulkInsertConstraintCheckMode
        {
            get
            {
                return bulkInsertConstraintCheckMode;
            }

            set
            {
                bulkInsertConstraintCheckMode = value;
            }
        }

        public Action<Action> ImpersonationContextRunner
        {
            get
            {
                return impersonationContextRunner;
            }

            set
            {
                impersonationContextRunner = value;
            }
        }
    }
}
