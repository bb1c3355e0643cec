/*
 * Keeps one sign-in type entity per name, matched case-insensitively, and records attached
 * entities as rows of a four-column data table that GetData hands out for persistence. Create
 * gives each new name the next sequential id, starting at zero, and links it to an item from the
 * database. Create only caches the entity. A row exists only once AttachCore runs for it, and that
 * needs the entity's Item and Item.Session to be set.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Ellavan.Utils;

namespace Ellavan.O365.AzureAd.StateInTime
{
    /// <summary>
    /// Implements data externalization for <see cref="SignInTypeEntity"/> entity.
    /// </summary>
    public class SignInTypeEntityStorage : EntityStorage<SignInTypeEntity>
    {
        DataTable m_dataTable;
        int m_nextMessageTypeId;
        /// <summary>
        /// Keyed case-insensitively, so "Password" and "PASSWORD" resolve to the same entity and
        /// the same id.
        /// </summary>
        readonly Dictionary<string, SignInTypeEntity> m_stanadrMessageTypes =
            new Dictionary<string, SignInTypeEntity>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Initializes a new instance of the <see cref="SignInTypeEntityStorage"/> class.
        /// </summary>
        /// <param name="database"></param>
        public SignInTypeEntityStorage(StateInTimeDatabase database)
            : base(database)
        {
            InitializeDataTable();
        }

        private void InitializeDataTable()
        {
            // CaseSensitive = false makes string comparisons inside the table, such as Select
            // filters, ignore case, which matches the dictionary's comparer.
            m_dataTable = new DataTable(Ln.Wrap("Category"))
                {
                    CaseSensitive = false,
                };
            m_dataTable.Columns.Add(Ln.Wrap("CategoryId"), typeof(int));
            m_dataTable.Columns.Add(Ln.Wrap("Name"), typeof(string));
            m_dataTable.Columns.Add(Ln.Wrap("ItemId"), typeof(int));
            m_dataTable.Columns.Add(Ln.Wrap("SessionId"), typeof(long));
        }

        /// <summary>
        /// Creates sign-in type entity by name.
        /// </summary>
        /// <param name="type">Name of the sign-in type.</param>
        /// <returns></returns>
        public SignInTypeEntity Create(string type)
        {
            SignInTypeEntity entity;
            // A name already seen returns the cached entity and uses no id. For example, "a" gets
            // 0, "b" gets 1, and a later "A" returns the entity with id 0.
            if (!m_stanadrMessageTypes.TryGetValue(type, out entity))
            {
                entity = new SignInTypeEntity
                    {
                        SignInTypeId = m_nextMessageTypeId++,
                        SignInTypeName = type,
                        Item = Database.GetItem(),
                    };
                // The entity is only cached here. It reaches the data table only when it is
                // attached.
                m_stanadrMessageTypes.Add(type, entity);
            }
            return entity;
        }

        protected override void AttachCore(SignInTypeEntity signInType)
        {
            // Each attach adds a new row, so attaching the same entity twice yields two rows with
            // the same CategoryId.
            m_dataTable.Rows.Add(CreateRow(signInType));
        }

        private DataRow CreateRow(SignInTypeEntity e)
        {
            DataRow row = m_dataTable.NewRow();
            row[Ln.Wrap("CategoryId")] = e.SignInTypeId;
            row[Ln.Wrap("Name")] = e.SignInTypeName;
            // Dereferences Item and then Item.Session, so an entity without either throws here and
            // no row is added.
            row[Ln.Wrap("ItemId")] = e.Item.ItemId;
            row[Ln.Wrap("SessionId")] = e.Item.Session.SessionId;
            return row;
        }

        /// <summary>
        /// Returns collections with data tables that should be persisted.
        /// </summary>
        /// <returns></returns>
        public override ICollection<DataTable> GetData()
        {
            // The list is new on each call but holds the live table, so rows attached later still
            // show up through it.
            var collection = new List<DataTable>();
            collection.Add(m_dataTable);
            return collection;
        }
    }
}
