/*
 * Turns snapshot SKUs into license entities and stores attached ones as rows of one DataTable.
 * Create copies the SKU's id, friendly name and part number and takes a new item from the
 * database, but it adds no row. AttachCore adds the row, and GetData returns the same table
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace Ellavan.O365.AzureAd.StateInTime
{
    public class LicenseEntityStorage : EntityStorage<LicenseEntity>
    {
        private DataTable table;

        private readonly Dictionary<Guid, LicenseEntity> licenses = new Dictionary<Guid, LicenseEntity>();

        public LicenseEntityStorage(StateInTimeDatabase database)
            : base(database)
        {
            this.Initialize();
        }

        private void Initialize()
        {
            // CaseSensitive false makes string comparisons within this table, such as Select
            // filters, ignore case.
            this.table = new DataTable(LicenseTableDescription.TableName) { CaseSensitive = false };
            this.table.Columns.Add(LicenseTableDescription.SkuId, typeof(Guid));
            this.table.Columns.Add(LicenseTableDescription.ProductName, typeof(string));
            this.table.Columns.Add(LicenseTableDescription.StringSkuId, typeof(string));
            this.table.Columns.Add(LicenseTableDescription.ItemId, typeof(int));
            this.table.Columns.Add(LicenseTableDescription.SessionId, typeof(long));
        }

        /// <summary>
        /// No lookup by SkuId is done here, so two calls for the same SKU give two separate
        /// entities, each with its own item.
        /// </summary>
        public LicenseEntity Create(Snapshot.Sku license)
        {
            LicenseEntity entity = new LicenseEntity();
            entity.SkuId = license.ObjectId;
            entity.ProductName = license.FriendlyName;
            entity.StringId = license.SkuPartNumber;
            entity.Item = this.Database.GetItem();

            return entity;
        }

        protected override void AttachCore(LicenseEntity license)
        {
            this.table.Rows.Add(GetRow(license));
        }

        private DataRow GetRow(LicenseEntity entity)
        {
            // Requires entity.Item and its Session to be non-null; the row takes the table's own
            // column schema.
            DataRow row = this.table.NewRow();
            row[LicenseTableDescription.SkuId] = entity.SkuId;
            row[LicenseTableDescription.ProductName] = entity.ProductName;
            row[LicenseTableDescription.StringSkuId] = entity.StringId;
            row[LicenseTableDescription.ItemId] = entity.Item.ItemId;
            row[LicenseTableDescription.SessionId] = entity.Item.Session.SessionId;

            return row;
        }

        public override ICollection<System.Data.DataTable> GetData()
        {
            List<DataTable> datatables = new List<DataTable>();
            
            datatables.Add(this.table);

            return datatables;
        }
    }
}
