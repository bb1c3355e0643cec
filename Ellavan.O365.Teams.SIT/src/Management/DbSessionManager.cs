/*
 * Manages the zero session in the database for one monitoring plan, whose name and id are fixed at
 * construction. It builds a stored-procedure operator and a bulk operator from the same connection
 * string and impersonator. InitZeroSession creates or updates the session, checks the remaining id
 * headroom, registers object types, and returns an uploader wired to both operators. Other methods
 * read the session time, delete the session, or prune items no longer in use.
 */
using System;
using System.Linq;
using Ellavan.O365.Teams.Common;
using Ellavan.O365.Teams.Common.Logging;
using Ellavan.O365.Teams.Common.Utils;
using Ellavan.O365.Teams.Snapshots;
using Ellavan.O365.Teams.SIT.Database;
namespace Ellavan.O365.Teams.SIT.Management
{
    public class DbSessionManager : IDatabaseSessionManager, IDisposable
    {
        private readonly string _mpName;
        private readonly Guid _mpId;
        private readonly IDatabaseOperator _dbOperator;
        private readonly IBulkDatabaseOperator _bulkOperator;

        public DbSessionManager(string connectionString, string monitoringPlanName, Guid monitoringPlanId, IImpersonator impersonator)
        {
            _mpId = monitoringPlanId;
            _mpName = monitoringPlanName;
            // This invariant name must be registered with DbProviderFactories, or GetFactory
            // throws inside the command runner.
            _dbOperator = new DbOperator("MySql.Data.MySqlClient", connectionString, impersonator, DBConstants.ConnectionTimeoutSettings.ConnectionTimeout);
            _bulkOperator = new DbBulkOperator(connectionString, impersonator, DBConstants.ConnectionTimeoutSettings.OperationTimeout);
        }

        public void Dispose()
        {
            _dbOperator.Dispose();
            _bulkOperator.Dispose();
        }
        /// <summary>
        /// Gets zero session datetime
        /// </summary>
        /// <returns></returns>
        public DateTime? GetZeroSessionDateTime()
        {
            return _dbOperator.GetZeroSessionDateTime(_mpName, _mpId);
        }
        /// <summary>
        /// Creates or updates the zero session and returns its uploader; throws DbIdOutOfLimitException when stored ids exceed the configured limit
        /// </summary>
        /// <param name="sessionTime"></param>
        /// <returns></returns>
        public IDatabaseSessionUploader InitZeroSession(DateTime sessionTime)
        {
            var sessionId = _dbOperator.AddOrUpdateSession(sessionTime, _mpName, _mpId);
            var dbIdLimit = CollectorSettings.Current.StateInTimeCollectSettings.DbIdLimit;

            // The two highest ids are also handed to the uploader as its starting points.
            var maxObjectsId = _dbOperator.GetObjectsHighestId(sessionId);
            var maxObjectPropertyValueId = _dbOperator.GetObjectPropertyValuesHighestId(sessionId);
            // With a limit of 1000, objects at 1200 and values at 900, the maximum 1200 exceeds
            // the limit and the exception names "objects"; a tie also names "objects".
            if (Math.Max(maxObjectsId, maxObjectPropertyValueId) > dbIdLimit)
            {
                throw new DbIdOutOfLimitException(maxObjectPropertyValueId > maxObjectsId ? "objectpropertyvalues" : "objects");
            }

            // Each of the five type names is registered through the stored procedure, giving a map
            // from name to database id. ToDictionary would throw if two names were equal.
            var objectTypeIds = new[]
            {
                ObjectTypeNames.SITE,
                ObjectTypeNames.SITELIST,
                ObjectTypeNames.SITEDOCUMENT,
                ObjectTypeNames.SITEGROUP,
                ObjectTypeNames.PERMISSION                
            }.ToDictionary(type => type, AddObjectType);

            var dbSessionoUploader = new SessionTablesUploader(sessionId, maxObjectsId, maxObjectPropertyValueId, _bulkOperator);
            dbSessionoUploader.AddObjectTypes(objectTypeIds);

            return new SessionUploader(_dbOperator, _bulkOperator, dbSessionoUploader);
        }

        /// <summary>
        /// Deletes zero session parameters
        /// </summary>
        public void DeleteZeroSession()
        {
            _dbOperator.DeleteZeroSession(_mpName, _mpId);
        }
        /// <summary>
        /// Deletes unused items
        /// </summary>
        public void DeleteUnusedItems(System.Collections.Generic.IEnumerable<string> usedItems)
        {
            // Each stored item of this plan is checked against usedItems without regard to case,
            // and every item not found is deleted one at a time. usedItems is searched once per
            // stored item.
            foreach (var item in _dbOperator.GetSessionItems(_mpId))
            {
                var id = item.Key;
                var name = item.Value;

                if (!usedItems.Contains(name, StringComparer.OrdinalIgnoreCase))
                {
                    Logger.Info("Deleting unused item " + name);
                    _dbOperator.DeleteItem(id);
                }
            }
        }

        /// <summary>
        /// Adapter that lets the operator's AddObjectType serve as the ToDictionary value selector.
        /// </summary>
        private int AddObjectType(string type) { return _dbOperator.AddObjectType(type); }
    }
}
