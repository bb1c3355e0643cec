/*
 * Runs three stored procedures against the session database through the shared dbCommand and
 * dbFactory: listing a product's sessions, updating session names for a managed object and
 * container id, and deleting one session by id. Each method calls OpenConnection, points dbCommand
 * at a procedure name, adds its input parameters and executes. Because the command object is
 * shared, its parameter collection must be emptied between calls, which the query and the update
 * do in finally blocks. The list query fills a DataTable and maps each row by column position into
 * ConfSessionState objects.
 */
using System;
using System.Data;
using System.Data.Common;

using Ellavan.Common.Services.Interfaces;

namespace Ellavan.Common.StateInTimeUpload
{
    public partial class SessionDatabaseOperator
    {
        /// <summary>
        /// Stored procedure names assigned to dbCommand.CommandText; each method runs its procedure
        /// with CommandType.StoredProcedure.
        /// </summary>
        protected readonly string spGetSessionsByProductCode = "sp_GetSessionsByProductCode";
        protected readonly string spUpdateSessionsNames = "sp_UpdateSessionsNames";
        protected readonly string spDeleteSessionById = "sp_DeleteSessionById";

        /// <summary>
        /// Gets the list of sessions registered for a product
        /// </summary>
        /// <returns>The list of sessions</returns>
        public System.Collections.Generic.List<IManagedObjectConfSession> GetSessionsByProductCode(int productCode)
        {
            //Open connection
            OpenConnection();

            // This try has no catch, so a failure during setup or Fill reaches the caller
            // untraced; only the finally runs.
            try
            {
                dbCommand.CommandText = spGetSessionsByProductCode;
                dbCommand.CommandType = CommandType.StoredProcedure;

                DbParameter param = dbFactory.CreateParameter();
                param.ParameterName = "@iProductCode";
                param.DbType = DbType.Int32;
                param.Direction = ParameterDirection.Input;
                param.Value = productCode.ToString();
                dbCommand.Parameters.Add(param);

                DbDataAdapter DBDaAdapter = dbFactory.CreateDataAdapter();

                // The adapter reuses the shared command with its parameter already attached, so
                // Fill runs sp_GetSessionsByProductCode for that product code.
                DBDaAdapter.SelectCommand = this.dbCommand;

                DataTable dtSessions = new DataTable();
                DBDaAdapter.Fill(dtSessions);

                var ret = new System.Collections.Generic.List<IManagedObjectConfSession>();

                //Check for records
                foreach (DataRow row in dtSessions.Rows)
                {
                    // Each row is converted in its own try, so a row whose values cannot be
                    // converted is traced and skipped while the remaining rows are still returned.
                    try
                    {
                        // Columns are read by position: 0 session id, 1 managed object, 2 product
                        // id, 3 managed object id, 4 a flag that is inverted, so true in column 4
                        // gives ZeroSession false.
                        var objAD = new ConfSessionState
                        {
                            SessionId = Convert.ToInt32(row.ItemArray[0]),
                            ManagedObject = row.ItemArray[1].ToString(),
                            ProductId = Convert.ToInt32(row.ItemArray[2]),
                            ManagedObjectId = row.ItemArray[3].ToString(),
                            ZeroSession = !Convert.ToBoolean(row.ItemArray[4])
                        };
                        ret.Add(objAD);
                    }
                    catch (Exception exc)
                    {
                        System.Diagnostics.Trace.TraceError("Database create connection error: {0} Trace: {1}", exc.Message, exc.StackTrace);
                    }
                }

                // An empty result set gives an empty list, not null.
                return ret;
            }
            finally
            {
                // Runs on success and on failure, leaving the shared command with no parameters
                // for the next call.
                dbCommand.Parameters.Clear();
            }
        }

        /// <summary>
        /// Updates the sessions names once the Container is moved.
        /// </summary>
        /// <param name="sManagedObject">The ActiveDirectory name.</param>
        /// <param name="containerId"> The ActiveDirectory ObjectId.</param>
        public void UpdateSessionsNames(string sManagedObject, Guid containerId)
        {
            // OpenConnection sits inside the try here, so a connection failure is traced by the
            // catch before it is rethrown.
            try
            {
                //Open connection
                OpenConnection();

                dbCommand.CommandText = spUpdateSessionsNames;
                dbCommand.CommandType = CommandType.StoredProcedure;
                // Removes any parameters left on the shared command before the two inputs are
                // added.
                dbCommand.Parameters.Clear();
                DbParameter param = dbFactory.CreateParameter();
                param.ParameterName = "@sManagedObject";
                param.DbType = DbType.String;
                param.Direction = ParameterDirection.Input;
                param.Value = sManagedObject;
                dbCommand.Parameters.Add(param);

                param = dbFactory.CreateParameter();
                param.ParameterName = "@containerId";
                param.DbType = DbType.Guid;
                param.Direction = ParameterDirection.Input;
                param.Value = containerId;
                dbCommand.Parameters.Add(param);

                dbCommand.ExecuteNonQuery();

                return;
            }
            catch (Exception exc)
            {
                System.Diagnostics.Trace.TraceError("Database create connection error: {0}", exc.ToString());
                // A bare throw keeps the original stack trace for the caller.
                throw;
            }
            finally
            {
                // Empties the shared parameter collection whether the update succeeded or threw.
                dbCommand.Parameters.Clear();
            }
        }

        /// <summary>
        /// Deletes the session by id.
        /// </summary>
        /// <param name="sessionID">The session identifier.</param>
        public void DeleteSessionById(int sessionID)
        {
            try
            {
                //Open connection
                OpenConnection();

                dbCommand.CommandText = spDeleteSessionById;
                dbCommand.CommandType = CommandType.StoredProcedure;

                DbParameter param = dbFactory.CreateParameter();
                param.ParameterName = "@sessionID";
                param.DbType = DbType.Int32;
                param.Direction = ParameterDirection.Input;
                param.Value = sessionID;
                dbCommand.Parameters.Add(param);

                dbCommand.ExecuteNonQuery();
                // Parameters are cleared only after a successful execute, since this method has no
                // finally block.
                dbCommand.Parameters.Clear();
                return;
            }
            catch (Exception exc)
            {
                // The exception is logged and then rethrown, so callers still see a failed delete.
                System.Diagnostics.Trace.TraceError("Database create connection error: {0}", exc.ToString());
                throw;
            }

        }
    }
}
