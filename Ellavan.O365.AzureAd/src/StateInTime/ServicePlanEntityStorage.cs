/*
 * Turns ServicePlanInfo objects into ServicePlanEntity objects and stores attached ones as rows of
 * one DataTable. Create dedupes by plan id through a cache, so each plan gets one entity and one
 * Item from the database. AttachCore converts an entity to a row and adds it, and GetData hands
 * back that single table, which the constructor builds before any attach.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Ellavan.O365.AzureAd.Snapshot;
using Resources;

namespace Ellavan.O365.AzureAd.StateInTime
{
    public class ServicePlanEntityStorage : EntityStorage<ServicePlanEntity>
    {
        #region Fields

        private DataTable _servicePlanTable;

        /// <summary>
        /// The cache lives as long as the storage. A later Create with a known plan id returns the
        /// first entity, keeping its first name, AppliesTo and Item even if the new info differs.
        /// </summary>
        private readonly Dictionary<Guid, ServicePlanEntity> _cache = new Dictionary<Guid, ServicePlanEntity>();

        #endregion

        #region Constructors

        public ServicePlanEntityStorage(StateInTimeDatabase database) : base(database)
        {
            CreateTable();
        }

        #endregion

        #region Public members

        public override ICollection<DataTable> GetData()
        {
            List<DataTable> list = new List<DataTable>();

            list.Add(_servicePlanTable);

            return list;
        }

        public ServicePlanEntity Create(ServicePlanInfo servicePlan)
        {
            ServicePlanEntity serviceEnt;

            if (!_cache.TryGetValue(servicePlan.ServicePlanId, out serviceEnt))
            {
                serviceEnt = new ServicePlanEntity
                {
                    PlanId = servicePlan.ServicePlanId,
                    PlanName = servicePlan.FriendlyName,
                    AppliesTo = servicePlan.AppliesTo,
                    Item = Database.GetItem()
                };

                _cache.Add(servicePlan.ServicePlanId, serviceEnt);
            }

            return serviceEnt;
        }

        #endregion

        #region Protected members

        protected override void AttachCore(ServicePlanEntity servicePlan)
        {
            _servicePlanTable.Rows.Add(Convert(servicePlan));
        }

        #endregion

        #region Private members

        private void CreateTable()
        {
            // Setting CaseSensitive to false makes string comparisons within the table ignore
            // case.
            _servicePlanTable = new DataTable(string.Format(ServiceLogsTableName.AzureAdServicePlanEntity)) { CaseSensitive = false };
            _servicePlanTable.Columns.Add(AzureAdSnapshotColumns.PlanId, typeof(Guid));
            _servicePlanTable.Columns.Add(AzureAdSnapshotColumns.PlanName, typeof(string));
            _servicePlanTable.Columns.Add(AzureAdSnapshotColumns.AppliesTo, typeof(string));
            _servicePlanTable.Columns.Add(AzureAdSnapshotColumns.ItemId, typeof(int));
            _servicePlanTable.Columns.Add(AzureAdSnapshotColumns.SessionId, typeof(long));
        }

        /// <summary>
        /// Builds a row on the table's schema without adding it. It reads Item.ItemId and
        /// Item.Session.SessionId, so the entity needs an Item with a Session.
        /// </summary>
        private DataRow Convert(ServicePlanEntity servicePlan)
        {
            DataRow row = _servicePlanTable.NewRow();

            row[AzureAdSnapshotColumns.PlanId] = servicePlan.PlanId;
            row[AzureAdSnapshotColumns.PlanName] = servicePlan.PlanName;
            row[AzureAdSnapshotColumns.AppliesTo] = servicePlan.AppliesTo;
            row[AzureAdSnapshotColumns.ItemId] = servicePlan.Item.ItemId;
            row[AzureAdSnapshotColumns.SessionId] = servicePlan.Item.Session.SessionId;

            return row;
        }

        #endregion
    }
}
