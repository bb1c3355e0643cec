/*
 * Keeps one issuer entity per name, ignoring case, and writes attached issuers as rows of a single
 * DataTable. Create returns the existing entity for a known name or makes a new one with the next
 * number. A row is added only when AttachCore runs, and GetData hands out that same table.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace Ellavan.O365.AzureAd.StateInTime
{
    public class IssuerEntityStorage : EntityStorage<IssuerEntity>
    {
        private DataTable table;
        /// <summary>
        /// Next IssuerId to give out; it starts at 0 and rises by one per new name.
        /// </summary>
        private int guid = 0;
        private readonly Dictionary<string, IssuerEntity> issuers = new Dictionary<string, IssuerEntity>(StringComparer.OrdinalIgnoreCase);

        public IssuerEntityStorage(StateInTimeDatabase database)
            : base(database)
        {
            Initialize();
        }

        /// <summary>
        /// This method is public, so calling it again replaces the table and drops its rows while
        /// the issuers cache keeps its entries.
        /// </summary>
        public void Initialize() 
        {
            this.table = new DataTable(IssuerTableDescription.TableName) { CaseSensitive = false };
            this.table.Columns.Add(IssuerTableDescription.IssuerId, typeof(int));
            this.table.Columns.Add(IssuerTableDescription.IssuerName, typeof(string));
            this.table.Columns.Add(IssuerTableDescription.ItemId, typeof(int));
            this.table.Columns.Add(IssuerTableDescription.SessionId, typeof(long));
        }

        public IssuerEntity Create(string issuerName) 
        {
            IssuerEntity existingIssuer;
            // Example: Create("abc") then Create("ABC") returns the same entity, with IssuerId 0
            // and name "abc".
            if (!issuers.TryGetValue(issuerName, out existingIssuer))
            {
                IssuerEntity issuer = new IssuerEntity()
                {
                    Item = this.Database.GetItem(),
                    IssuerId = guid++,
                    IssuerName = issuerName
                };

                existingIssuer = issuer;
                issuers.Add(existingIssuer.IssuerName, existingIssuer);
            }

            return existingIssuer;
        }

        protected override void AttachCore(IssuerEntity issuer)
        {
            this.table.Rows.Add(GetRow(issuer));
        }

        private DataRow GetRow(IssuerEntity entity)
        {
            // Needs entity.Item and Item.Session to be non-null, since their ids are read below.
            DataRow row = this.table.NewRow();
            row[IssuerTableDescription.IssuerId] = entity.IssuerId;
            row[IssuerTableDescription.IssuerName] = entity.IssuerName;
            row[IssuerTableDescription.ItemId] = entity.Item.ItemId;
            row[IssuerTableDescription.SessionId] = entity.Item.Session.SessionId;

            return row;
        }

        public override ICollection<DataTable> GetData()
        {
            List<DataTable> datatables = new List<DataTable>();

            datatables.Add(this.table);

            return datatables;
        }
    }
}
