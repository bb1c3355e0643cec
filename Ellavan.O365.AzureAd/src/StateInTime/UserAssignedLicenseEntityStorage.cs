/*
 * Turns a user's assigned licenses into license entities and, once they are attached, into rows of
 * an in-memory DataTable. Create stamps each license with a running Id and a license-set id shared
 * by the whole call, and asks LicenseToPlanEntityStorage for that license's plan entities.
 * AttachCore later attaches those plan entities to their storage before adding the license's own
 * row. GetData hands out the one table that collects every attached row.
 */
using Ellavan.O365.AzureAd.Resources;
using Ellavan.O365.AzureAd.Snapshot;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;

namespace Ellavan.O365.AzureAd.StateInTime
{
    public class UserAssignedLicenseEntityStorage : EntityStorage<UserAssignedLicenseEntity>
    {
        private const string TableName = "UserAssignedLicense";

        private const string IdColumnName = "Id";

        private const string LicenseSetIdColumnName = "LicenseSetId";

        private const string ServicePlanSetIdColumnName = "ServicePlanSetId";

        private const string SkuIdColumnName = "SkuId";

        private const string ItemIdColumnName = "ItemId";

        private const string SessionIdColumnName = "SessionId";

        /// <summary>
        /// Holds one row per attached license; InitializeData builds it in the constructor and
        /// nothing here replaces it.
        /// </summary>
        private DataTable data;

        private readonly LicenseToPlanEntityStorage licenseToPlanEntityStorage;

        /// <summary>
        /// Every entity of one Create call shares this value, and the call raises it by one
        /// afterwards, so each call forms its own set.
        /// </summary>
        private long licenseSetId = 0;

        /// <summary>
        /// Next entity Id; starts at 0 and rises by one per license across all calls.
        /// </summary>
        private long id;

        public UserAssignedLicenseEntityStorage(StateInTimeDatabase database, LicenseToPlanEntityStorage licenseToPlanEntityStorage)
            : base(database)
        {
            this.licenseToPlanEntityStorage = licenseToPlanEntityStorage;
            this.InitializeData();
        }

        private void InitializeData()
        {
            this.data = new DataTable(UserAssignedLicenseEntityStorage.TableName)
            {
                CaseSensitive = false,
            };
            this.data.Columns.Add(UserAssignedLicenseEntityStorage.IdColumnName, typeof(long));
            this.data.Columns.Add(UserAssignedLicenseEntityStorage.LicenseSetIdColumnName, typeof(long));
            this.data.Columns.Add(UserAssignedLicenseEntityStorage.ServicePlanSetIdColumnName, typeof(long));
            this.data.Columns.Add(UserAssignedLicenseEntityStorage.SkuIdColumnName, typeof(Guid));
            this.data.Columns.Add(UserAssignedLicenseEntityStorage.ItemIdColumnName, typeof(int));
            this.data.Columns.Add(UserAssignedLicenseEntityStorage.SessionIdColumnName, typeof(int));
        }

        /// <summary>
        /// Example: a first call with two licenses yields Ids 0 and 1, both in set 0; a second call
        /// with one license yields Id 2 in set 1. An empty input returns an empty list but still
        /// uses up a set id.
        /// </summary>
        public IEnumerable<UserAssignedLicenseEntity> Create(IEnumerable<AssignedLicense> assignedLicense)
        {
            var list = new List<UserAssignedLicenseEntity>();
            foreach (var license in assignedLicense)
            {
                var entity = new UserAssignedLicenseEntity()
                {
                    Id = this.id++,
                    LicenseSetId = this.licenseSetId,
                    SkuId = license.SkuId,
                    Item = this.Database.GetItem(),
                };

                foreach (var plan in this.licenseToPlanEntityStorage.Create(license))
                {
                    entity.LicenseToPlans.Add(plan);
                }

                list.Add(entity);
            }

            this.licenseSetId++;
            return list;
        }

        protected override void AttachCore(UserAssignedLicenseEntity userAssignedLicense)
        {
            foreach (var licenseToPlanEntity in userAssignedLicense.LicenseToPlans)
            {
                this.licenseToPlanEntityStorage.Attach(licenseToPlanEntity);
            }

            // Plan entities are attached before this row is added, so they reach their storage
            // first.
            this.data.Rows.Add(this.CreateRow(userAssignedLicense));
        }

        private DataRow CreateRow(UserAssignedLicenseEntity e)
        {
            var row = this.data.NewRow();
            row[UserAssignedLicenseEntityStorage.IdColumnName] = e.Id;
            row[UserAssignedLicenseEntityStorage.LicenseSetIdColumnName] = e.LicenseSetId;
            // With no plans the ServicePlanSetId cell stays DBNull; otherwise it takes the first
            // plan's value.
            if (e.LicenseToPlans.Any())
            {
                row[UserAssignedLicenseEntityStorage.ServicePlanSetIdColumnName] = e.LicenseToPlans.First().ServicePlanSetId;
            }

            row[UserAssignedLicenseEntityStorage.SkuIdColumnName] = e.SkuId;
            row[UserAssignedLicenseEntityStorage.ItemIdColumnName] = e.Item.ItemId;
            row[UserAssignedLicenseEntityStorage.SessionIdColumnName] = e.Item.Session.SessionId;
            return row;
        }

        public override ICollection<DataTable> GetData()
        {
            // Builds a new list on each call but always holds the same table instance, so rows
            // attached later still appear in it.
            return new List<DataTable>() { this.data };
        }
    }
}
