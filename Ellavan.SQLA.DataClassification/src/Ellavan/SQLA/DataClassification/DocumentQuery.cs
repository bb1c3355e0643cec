/*
 * Holds the parameters and classification result of one document query as plain mutable fields:
 * server, instance, database, schema and table names, their optional numeric ids, a time stamp
 * with a range, and the taxonomies. Each setter overwrites its field with no validation, and each
 * getter returns it unchanged. Classify is the one member that transforms data, turning library
 * taxonomy entries into the service-side Taxonomy records kept in the same field that
 * SetTaxonomies writes.
 */
using Ellavan.Common.DcLib;
using Ellavan.SQLA.Common.Services.Interfaces;
using Ellavan.SQLA.DcLib.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using Taxonomy = Ellavan.SQLA.Common.Services.Interfaces.Taxonomy;

namespace Ellavan.SQLA.DataClassification
{
    internal sealed class DocumentQuery : VelleNoSqlDocumentQuery, IDocumentQuery
    {
        private string _server;
        private string _instance;
        private string _database;
        private string _schema;
        private string _table;
        private TimeSpan _timeStampRange;
        private DateTime _timeStamp;
        private ICollection<Taxonomy> _taxonomies;
        /// <summary>
        /// The ids are nullable, so an id that was never set reads as null rather than 0.
        /// </summary>
        private int? _databaseId;
        private int? _schemaId;
        private int? _tableId;

        public string GetServer()
        {
            return _server;
        }

        public void SetServer(string server)
        {
            _server = server;
        }

        public string Instance => _instance;

        public void SetInstance(string instance)
        {
            _instance = instance;
        }

        public string Database => _database;

        public void SetDatabase(string database)
        {
            _database = database;
        }

        public string Schema => _schema;

        public void SetSchema(string schema)
        {
            _schema = schema;
        }

        public string Table => _table;

        public void SetTable(string table)
        {
            _table = table;
        }

        public TimeSpan TimeStampRange => _timeStampRange;

        public void SetTimeStampRange(TimeSpan timeStampRange)
        {
            _timeStampRange = timeStampRange;
        }

        public DateTime TimeStamp => _timeStamp;

        public void SetTimeStamp(DateTime timeStamp)
        {
            _timeStamp = timeStamp;
        }

        public ICollection<Taxonomy> GetTaxonomies()
        {
            return _taxonomies;
        }

        /// <summary>
        /// Keeps the caller's collection reference as-is, so later changes the caller makes to it
        /// show up through GetTaxonomies.
        /// </summary>
        public void SetTaxonomies(ICollection<Taxonomy> taxonomies)
        {
            _taxonomies = taxonomies;
        }

        public int? DatabaseId => _databaseId;

        public void SetDatabaseId(int? databaseId)
        {
            _databaseId = databaseId;
        }

        public int? SchemaId => _schemaId;

        public void SetSchemaId(int? schemaId)
        {
            _schemaId = schemaId;
        }

        public int? TableId => _tableId;

        public void SetTableId(int? tableId)
        {
            _tableId = tableId;
        }

        /// <summary>
        /// Replaces any earlier taxonomies with a new list, copying each entry's Name and putting
        /// its BitId in Id; an entry with BitId 4 becomes a Taxonomy with Id 4. A null argument
        /// makes Select throw, and an empty one leaves an empty list.
        /// </summary>
        public void Classify(ICollection<Ellavan.Common.DcLib.Taxonomy> taxonomies)
        {
            _taxonomies = taxonomies.Select(t => new Taxonomy { Name = t.Name, Id = t.BitId }).ToList();
        }
    }
}
