/*
 * Maps each session, item, object type and segment request to one stored procedure or one SQL text
 * from Queries, all sent through a single command runner. Id-returning procedures read their
 * result from one output parameter converted to int. The lookup methods pass true, so an empty
 * output yields 0 or DateTime.MinValue instead of an exception. Disposing the operator disposes
 * the runner and closes its connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Ellavan.O365.Teams.Common.Utils;

namespace Ellavan.O365.Teams.SIT.Database
{
    public class DbOperator : IDatabaseOperator, IDisposable
    {
        /// <summary>
        /// Sent to the session procedures and the session query so that rows are scoped to this
        /// product code.
        /// </summary>
        private const int SitProductCode = 59;
        /// <summary>
        /// Value that sit_sp_add_or_update_zero_session returns when it fails.
        /// </summary>
        private const int DbFailure = -1;

        private readonly IDbCommandRunner _runner;

        private bool _disposed;

        public DbOperator(string provider, string connectionString, IImpersonator impersonator, TimeSpan operationTimeout)
        {
            _runner = new DbCommandRunner(provider, connectionString, impersonator, operationTimeout);   
        }

        public int AddOrUpdateSession(DateTime sessionTime, string monitoringPlanName, Guid monitoringPlanId)
        {
            // The parameter is named @RETURN_VALUE but registered with Output direction, because
            // the runner accepts only Input and Output.
            var retval = _runner.Run<int>("sit_sp_add_or_update_zero_session", CommandType.StoredProcedure, new List<DbParam>
            {
                new DbParam("@monPlanName", DbType.String, ParameterDirection.Input, monitoringPlanName),
                new DbParam("@monPlanId", DbType.Guid, ParameterDirection.Input, monitoringPlanId),
                new DbParam("@sessionDateTime", DbType.DateTime, ParameterDirection.Input, sessionTime),
                new DbParam("@productCode", DbType.Int32, ParameterDirection.Input, SitProductCode),
                new DbParam("@RETURN_VALUE", DbType.Int32, ParameterDirection.Output)
            });

            // -1 becomes a DbOperationException, and any other value is returned as the session
            // id.
            if (retval == DbFailure)
            {
                throw new DbOperationException(ErrorMessages.ERROR_CREATING_OR_UPDATING_ZERO_SESSION,
                    "sit_sp_add_or_update_zero_session");
            }

            return retval;
        }

        public int AddItem(string name, int sessionId)
        {
            // Without the true flag, an empty output throws InvalidDataException instead of
            // returning 0.
            return _runner.Run<int>("sit_sp_add_item", CommandType.StoredProcedure, new List<DbParam>
            {
                new DbParam("@name", DbType.String, ParameterDirection.Input, name),
                new DbParam("@sessionId", DbType.Int32, ParameterDirection.Input, sessionId),
                new DbParam("@RETURN_VALUE", DbType.Int32, ParameterDirection.Output)
            });
        }

        public int AddObjectProperty(string internalName, string friendlyName)
        {
            return _runner.Run<int>("sit_sp_add_object_property", CommandType.StoredProcedure, new List<DbParam>
            {
                new DbParam("@objectPropName", DbType.String, ParameterDirection.Input, internalName),
                new DbParam("@objectFriendlyPropName", DbType.String, ParameterDirection.Input, friendlyName),
                new DbParam("@RETURN_VALUE", DbType.Int32, ParameterDirection.Output)
            });
        }

        public int AddObjectType(string type)
        {
            return _runner.Run<int>("sit_sp_add_object_type", CommandType.StoredProcedure, new List<DbParam>()
            {
                new DbParam("@name", DbType.String, ParameterDirection.Input, type),
                new DbParam("@RETURN_VALUE", DbType.Int32, ParameterDirection.Output)
            });
        }

        public int AddObjectSegment(string segmentName, int sessionId)
        {
            return _runner.Run<int>("sit_sp_add_object_segment", CommandType.StoredProcedure, new List<DbParam>
            {
                new DbParam("@name", DbType.String, ParameterDirection.Input, segmentName),
                new DbParam("@sessionId", DbType.Int32, ParameterDirection.Input, sessionId),
                new DbParam("@RETURN_VALUE", DbType.Int32, ParameterDirection.Output)
            });
        }

        public DateTime? GetZeroSessionDateTime(string monitoringPlanName, Guid monitoringPlanId)
        {
            // The true flag turns an empty @snapshotDate into default(DateTime), which the next
            // line maps to null.
            var retval = _runner.Run<DateTime>("sit_sp_get_zero_session_state", CommandType.StoredProcedure, new List<DbParam>
            {
                new DbParam("@monPlanName", DbType.String, ParameterDirection.Input, monitoringPlanName),
                new DbParam("@monPlanId", DbType.Guid, ParameterDirection.Input, monitoringPlanId),
                new DbParam("@productCode", DbType.Int32, ParameterDirection.Input, SitProductCode),
                new DbParam("@snapshotDate", DbType.DateTime, ParameterDirection.Output)
            }, true);
            // DateTime.MinValue serves as the marker for "no zero session", so a stored MinValue
            // would also read as null.
            return retval == default(DateTime) ? (DateTime?)null : retval;
        }

        public int GetObjectsHighestId(int sessionId)
        {
            // The true flag makes an empty output return 0, the starting point when the session
            // has no objects yet.
            return _runner.Run<int>("sit_sp_get_objects_highest_id", CommandType.StoredProcedure, new List<DbParam>
            {           
                new DbParam("@session_id", DbType.Int32, ParameterDirection.Input, sessionId),
                new DbParam("object_id", DbType.Int32, ParameterDirection.Output)
            }, true);
        }

        public int GetObjectPropertyValuesHighestId(int sessionId)
        {
            return _runner.Run<int>("sit_sp_get_objectpropertyvalues_highest_id", CommandType.StoredProcedure, new List<DbParam>
            {
                new DbParam("@session_id", DbType.Int32, ParameterDirection.Input, sessionId),
                new DbParam("@id", DbType.Int32, ParameterDirection.Output)
            }, true);
        }

        public IDictionary<int, string> GetSessionItems(Guid mpId)
        {
            // The query embeds the plan id and product code in its text, so no parameters are
            // passed. DataTable makes the runner fill a table rather than read a scalar.
            var dt = _runner.Run<DataTable>(Queries.GetSessionItems(mpId.ToString(), SitProductCode), 
                                            CommandType.Text, new List<DbParam>());

            var retval = new Dictionary<int, string>();
            foreach (DataRow row in dt.Rows)
            {
                // Columns are read by position, id then name. Dictionary.Add throws
                // ArgumentException if the same id appears twice.
                retval.Add(int.Parse(row.ItemArray[0].ToString()), row.ItemArray[1].ToString());
            }
            return retval;
        }

        public void UpdateSessionDateTime(int sessionId, DateTime sessionDateTime)
        {
            // The timestamp is formatted as day.month.year with five fractional digits and
            // embedded in SQL, where it is cast to datetime2.
            _runner.PerformOperation(Queries.UpdateSessionDateTime(sessionId.ToString(), sessionDateTime.ToString("dd.MM.yyyy HH:mm:ss.fffff")));
        }

        public void SwitchHiddenObjects(int sessionId, int itemId, string segmentName)
        {
            // Run<object> with no output parameter just executes the procedure; the returned
            // default value is ignored.
            _runner.Run<object>("sit_sp_switch_hidden_objects", CommandType.StoredProcedure, new List<DbParam>
            {
                new DbParam("@sessionId", DbType.Int32, ParameterDirection.Input, sessionId),
                new DbParam("@itemId", DbType.Int32, ParameterDirection.Input, itemId),
                new DbParam("@segmentName", DbType.String, ParameterDirection.Input, segmentName),
            });
        }

        public void DeleteHiddenObjects(int sessionId)
        {
            _runner.Run<object>("sit_sp_delete_hidden_objects", CommandType.StoredProcedure, new List<DbParam>
            {
                    new DbParam("@sessionId", DbType.Int32, ParameterDirection.Input, sessionId),
            });
        }

        public void DeleteZeroSession(string monitoringPlanName, Guid monitoringPlanId)
        {
            _runner.Run<object>("sit_sp_delete_zero_session", CommandType.StoredProcedure, new List<DbParam>
            {
                new DbParam("@monPlanName", DbType.String, ParameterDirection.Input, monitoringPlanName),
                new DbParam("@monPlanId", DbType.Guid, ParameterDirection.Input, monitoringPlanId),
                new DbParam("@productCode", DbType.Int32, ParameterDirection.Input, SitProductCode)
            });
        }

        public void DeleteItem(int itemId)
        {
            _runner.Run<object>("sit_sp_delete_item", CommandType.StoredProcedure, new List<DbParam>
            {
                    new DbParam("@id", DbType.Int32, ParameterDirection.Input, itemId),
            });
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// The flag turns repeat Dispose calls into no-ops; the runner is disposed only once.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (_disposed) return;

            if (disposing)
            {
                _runner.Dispose();
            }
            _disposed = true;
        }
    }
}
