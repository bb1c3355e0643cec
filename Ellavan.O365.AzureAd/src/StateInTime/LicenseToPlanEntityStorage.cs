/*
 * Expands an assigned license into one entity per enabled service plan and stores attached ones as
 * rows of one DataTable. Two counters live across calls: one numbers every entity, the other
 * numbers each plan set, so entities from the same Create call share a set id.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Ellavan.O365.AzureAd.StateInTime
{
    public class LicenseToPlanEntityStorage : EntityStorage<LicenseToPlanEntity>
    {
        private DataTable table;
        private long guid;
        private long planSetId;
        private Dictionary<int, HashSet<Guid>> licenseToPlansDictionary = new Dictionary<int, HashSet<Guid>>();

        public LicenseToPlanEntityStorage(StateInTimeDatabase database)
            : base(database)
        {
            Initialize();
        }

        private void Initialize()
        {
            this.table = new DataTable(LicenseToPlanTableDescription.TableName) { CaseSensitive = false };
            this.table.Columns.Add(LicenseToPlanTableDescription.Id, typeof(long));
            this.table.Columns.Add(LicenseToPlanTableDescription.PlanSetId, typeof(long));
            this.table.Columns.Add(LicenseToPlanTableDescription.ServicePlanId, typeof(Guid));
            this.table.Columns.Add(LicenseToPlanTableDescription.ItemId, typeof(int));
            this.table.Columns.Add(LicenseToPlanTableDescription.SessionId, typeof(int));
        }

        /// <summary>
        /// Each entity gets the next Id and its own item; the set id moves on only when the license
        /// had plans. Example: licenses with 3 plans, then 0, then 2 give Ids 0, 1, 2 with set 0,
        /// then an empty list, then Ids 3, 4 with set 1.
        /// </summary>
        public IEnumerable<LicenseToPlanEntity> Create(Snapshot.AssignedLicense assignedLicense)
        {
            var licenseToPlans = new List<LicenseToPlanEntity>();

            foreach (var plan in assignedLicense.EnabledPlans)
            {
                var licenseToPlan = new LicenseToPlanEntity();
                licenseToPlan.Id = guid++;
                licenseToPlan.ServicePlanSetId = planSetId;
                licenseToPlan.ServicePlanId = plan;
                licenseToPlan.Item = Database.GetItem();
                licenseToPlans.Add(licenseToPlan);
            }

            // Without this check, a license with no plans would use up a set id that no row
            // carries.
            if (assignedLicense.EnabledPlans.Any())
            {
                planSetId++;
            }

            return licenseToPlans;
        }

        protected override void AttachCore(LicenseToPlanEntity licenseToPlan)
        {
            table.Rows.Add(GetRow(licenseToPlan));
        }

        private DataRow GetRow(LicenseToPlanEntity entity)
        {
            DataRow row = table.NewRow();
            row[LicenseToPlanTableDescription.Id] = entity.Id;
            row[LicenseToPlanTableDescription.PlanSetId] = entity.ServicePlanSetId;
            row[LicenseToPlanTableDescription.ServicePlanId] = entity.ServicePlanId;
            row[LicenseToPlanTableDescription.ItemId] = entity.Item.ItemId;
            row[LicenseToPlanTableDescription.SessionId] = entity.Item.Session.SessionId;

            return row;
        }

        public override ICollection<DataTable> GetData()
        {
            List<DataTable> datatables = new List<DataTable>();

            datatables.Add(table);

            return datatables;
        }
    }
}
