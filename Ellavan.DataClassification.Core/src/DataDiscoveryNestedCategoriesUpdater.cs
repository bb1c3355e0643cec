/*
 * Serves as the base for updaters that refresh the object references of a nested folder through
 * two stored procedures. A subclass implements Update over a set of path cache entries and calls
 * UpdateCategories with a folder. That method runs the delete-excess procedure and then the
 * insert-new procedure in one transaction on the shared connection, and it rolls back and rethrows
 * on any error.
 */
using Ellavan.AuditCore.ConfigServer;
using Ellavan.CommonAPI.Common;
using Ellavan.CommonAPI.Interfaces;
using Ellavan.DataClassification.Core.Resources;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace Ellavan.DataClassification.Core
{
    public abstract class DataDiscoveryNestedCategoriesUpdater
    {
        public abstract void Update(HashSet<DataClassificationPathCache> dataObjects);

        /// <summary>
        /// Both procedure names come from the subclass, so the subclass chooses which procedures
        /// UpdateCategories runs.
        /// </summary>
        protected DataDiscoveryNestedCategoriesUpdater(
            DataDiscoveryConfiguration configuration,
            ICancellationSource cancellationSource,
            SqlConnection connection,
            ILogWriter logWriter,
            string spDeleteExcessObjectReferencesProcName,
            string spInsertNewObjectReferencesProcName)
        {
            Configuration = configuration;
            CancellationSource = cancellationSource;
            Connection = connection;
            this.logWriter = logWriter;
            this.spDeleteExcessObjectReferencesProcName = spDeleteExcessObjectReferencesProcName;
            this.spInsertNewObjectReferencesProcName = spInsertNewObjectReferencesProcName;
        }

        protected SqlConnection Connection { get; set; }

        protected DataDiscoveryConfiguration Configuration { get; set; }

        protected ICancellationSource CancellationSource { get; set; }

        protected ILogWriter LogWriter { get { return logWriter; } }

        private string spDeleteExcessObjectReferencesProcName { get; }

        private string spInsertNewObjectReferencesProcName { get; }

        private readonly ILogWriter logWriter;

        protected void UpdateCategories(
            string nestedFolder)
        {
            // Both calls share one transaction, so removing excess references and inserting new
            // ones commit together or not at all. The delete procedure always runs before the
            // insert procedure.
            using (SqlTransaction transaction = Connection.BeginTransaction(DataResource.TransaksnName))
            {
                try
                {
                    LogWriter.TraceVerbose(nestedFolder);

                    UpdateObjectReferences(transaction, spDeleteExcessObjectReferencesProcName, nestedFolder);
                    UpdateObjectReferences(transaction, spInsertNewObjectReferencesProcName, nestedFolder);

                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    // The error is logged with the folder and the exception message, then the
                    // transaction is rolled back and the exception is rethrown with its stack
                    // intact.
                    LogWriter.TraceError(
                        String.Format(DataClassificationResource.UnableUpdateCategoriesError, nestedFolder, ex.Message));
                    transaction.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Runs one stored procedure with the folder as its only parameter. The command is enlisted
        /// in the given transaction, because SqlClient requires a command on a connection with an
        /// open local transaction to have that transaction set.
        /// </summary>
        private void UpdateObjectReferences(
            SqlTransaction tran, 
            string commandText,
            string nestedFolder)
        {
            using (var cmdCreator = new SqlCommandCreator())
            {
                SqlCommand cmd = cmdCreator.Create(Connection, commandText,
                    Configuration.CoreConfiguration.MatchingSettings.SqlCommandTimeout);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Transaction = tran;

                SqlCommandCreator.AddSqlParameter(cmd, SQLResource.SQLParameterNestedFolder, SqlDbType.NText, nestedFolder);
                cmd.ExecuteNonQuery();
            }
        }
    }
}
