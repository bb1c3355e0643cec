/*
 * Exposes a database snapshot file as a paged tree of containers and documents, with one node per
 * database and one per table. CollectServerContent runs once, lazily, and hands out integer ids
 * from a shared counter: each database takes one id and its tables take the ids right after it.
 * ReadChildPages, ReadContainerStats and GetStream all rebuild table ids by counting from the
 * database id in the order the tables are read, so they rely on that order staying the same.
 * ReadDocuments streams tables as documents through enumerators kept per token, and the classifier
 * supplies taxonomy matches and counts.
 */
using Ellavan.Common.DcLib.Ixdevo;
using Ellavan.SQLA.DcLib.Ixdevo;
using Ellavan.SQLA.Sit.ObjectModel;
using Ellavan.SQLA.Sit.Snapshot.Reader;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.SQLA.DcLib.Utils
{
    /// <summary>
    /// Implements the generic service contract over one snapshot file; the reader is opened in the
    /// constructor and released only by Dispose.
    /// </summary>
    public class SitSnapshotIxdevoService : IIxdevoService<Document, ContainerStat<ContainerDetails>>, IPersist, IDisposable
    {
        private readonly string filePath;
        private readonly SnapshotReader snapshotReader;
        /// <summary>
        /// Filled by CollectServerContent; stays null until one of the public reads triggers it.
        /// </summary>
        private string serverName;

        private readonly IEqualityComparer<string> urlComparer;
        private readonly ISitClassifier sitClassifier;

        /// <summary>
        /// Guards the one-time id assignment, so database and table ids stay fixed for the life of
        /// the instance.
        /// </summary>
        private bool serverContentCollected;
        private bool disposed;
        /// <summary>
        /// Maps each token issued by ReadDocuments to its live enumerator; entries stay here until
        /// Dispose, which disposes any still held.
        /// </summary>
        private Dictionary<Guid, IEnumerator<KeyValuePair<Document, string[]>>> readDocumentsEnumerators = new Dictionary<Guid, IEnumerator<KeyValuePair<Document, string[]>>>();
        private int pageSize = 500;

        /// <summary>
        /// Database paired with its id, in ascending id order; ReadContainerStats depends on that
        /// order to stop its scan early.
        /// </summary>
        private List<KeyValuePair<IReadOnlyDatabase, int>> databaseIds = new List<KeyValuePair<IReadOnlyDatabase, int>>();
        private SequenceCounter idGen = new SequenceCounter();

        public SitSnapshotIxdevoService(string filePath, ISitClassifier sitc, IEqualityComparer<string> urlComp)
        {
            this.filePath = filePath;
            this.sitClassifier = sitc;
            // Creating the reader here means a bad path fails at construction, not on the first
            // read.
            this.snapshotReader = new SnapshotReader(filePath);
            this.urlComparer = urlComp;
        }

        public string FilePath => this.filePath;

        public int PageSize { get => pageSize; set => pageSize = value; }

        /// <summary>
        /// With databases A (2 tables) and B, ids come out as A=0, its tables 1 and 2, then B=3.
        /// </summary>
        private void CollectServerContent()
        {
            if (serverContentCollected)
                return;
            serverContentCollected = true;
            var serverReader = snapshotReader.GetServerReader();
            this.serverName = serverReader.GetServer().Name;
            foreach (var db in serverReader.GetDatabases())
            {
                var dbPair = new KeyValuePair<IReadOnlyDatabase, int>(db, idGen.Next());
                this.databaseIds.Add(dbPair);

                var dbReader = snapshotReader.GetDatabaseReader(db.ObjectId.Id);

                foreach (var tbl in dbReader.GetTables())
                {
                    // Only advances the counter so each table reserves an id; the value is rebuilt
                    // later by counting.
                    idGen.Next();
                }
            }
        }

        public ICollection<ChildPage> ReadChildPages(int parentPageId, ref string token)
        {
            this.CollectServerContent();
            List<ChildPage> result = new List<ChildPage>();
            // A non-empty token means the single page was already returned, so the caller gets an
            // empty list as the end signal.
            if (!string.IsNullOrEmpty(token))
            {
                return result;
            }
            var select = databaseIds.FindAll(x => x.Value == parentPageId);
            // A table id or unknown id matches no database and throws; only database ids have
            // children.
            if (select.Count != 1)
            {
                throw new ArgumentOutOfRangeException("queryId", parentPageId, null);
            }
            IReadOnlyDatabase database = select[0].Key;
            IDatabaseReader databaseReader = this.snapshotReader.GetDatabaseReader(database.ObjectId.Id);
            Dictionary<int, string> schemaNames = new Dictionary<int, string>();
            foreach (var schema in databaseReader.GetSchemas())
            {
                schemaNames[schema.ObjectId.Id] = schema.Name;
            }
            int pageId = parentPageId;
            foreach (Table table in databaseReader.GetTables())
            {
                // Child ids are parentPageId+1, +2, ..., matching the ids reserved in
                // CollectServerContent; an unknown schema id throws from the dictionary lookup.
                var cp = new ChildPage(++pageId, GetPath(database.Name, schemaNames[table.ParentId.Id], table.Name), null);
                result.Add(cp);
            }
            // Marks the listing as finished so the next call with this token returns empty.
            token = "$";
            return result;
        }

        public ContainerStat<ContainerDetails> ReadContainerStats(int pageId)
        {
            this.CollectServerContent();
            IReadOnlyDatabase keyDatabase = null;
            int? keyDatabaseId = null;
            // Keeps the last database whose id is not above pageId. With A=0 and B=3, pageId 2
            // stops at B and selects A.
            foreach (var pair in databaseIds)
            {
                if (pair.Value > pageId)
                    break; // there is no matching container
                keyDatabase = pair.Key;
                keyDatabaseId = pair.Value;
            }
            // Reached when pageId is below the first database id, for example a negative value.
            if (!keyDatabaseId.HasValue)
            {
                throw new ArgumentOutOfRangeException("pageId", pageId, null);
            }
            if (keyDatabaseId.Value == pageId)
            {
                //database is the container
                var cdb = new ContainerDetails(this.serverName, keyDatabase.Name, keyDatabase.ObjectId.Id, null, 0, null, 0);
                return new ContainerStat<ContainerDetails>(cdb, new TaxonomyCount[0]);
            }

            var dbReader = snapshotReader.GetDatabaseReader(keyDatabase.ObjectId.Id);

            // Counts up from the database id; for pageId 2 under A=0 the second table matches.
            var pageIndex = keyDatabaseId.Value;
            Table keyTable = null;
            foreach (var tbl in dbReader.GetTables())
            {
                if (++pageIndex == pageId)
                {
                    keyTable = tbl;
                    break;
                }
            }
            // The id lies past the last table of the selected database.
            if (keyTable == null)
            {
                throw new ArgumentOutOfRangeException("pageId", pageId, null);
            }

            string schemaName = null;
            foreach (var schema in dbReader.GetSchemas())
            {
                if (schema.ObjectId.Id == keyTable.ParentId.Id)
                {
                    schemaName = schema.Name;
                    break;
                }
            }

            var ctbl = new ContainerDetails(this.serverName, keyDatabase.Name, keyDatabase.ObjectId.Id, schemaName, keyTable.ParentId.Id, keyTable.Name, keyTable.ObjectId.Id);
            return new ContainerStat<ContainerDetails>(ctbl, this.sitClassifier.GetTableTaxStats(ctbl.DatabaseName, ctbl.SchemaName, ctbl.TableName));
        }

        /// <summary>
        /// A null token starts a new stream and returns its GUID as the token; later calls pass it
        /// back to resume where the last page ended.
        /// </summary>
        public ICollection<ClassifiedDocument<Document>> ReadDocuments(DocumentFilter filter, ref string token)
        {
            System.Collections.Generic.IEnumerator<KeyValuePair<Document, string[]>> enumerator;
            if (token == null)
            {
                Guid gid = Guid.NewGuid();
                token = gid.ToString();
                enumerator = GetStream(filter.UrlStartPath, filter.SourceId).GetEnumerator();
                readDocumentsEnumerators.Add(gid, enumerator);
            }
            else
            {
                Guid gid;
                if (!Guid.TryParse(token, out gid))
                    throw new ArgumentException("Invalid token");
                if (!readDocumentsEnumerators.TryGetValue(gid, out enumerator))
                    throw new ArgumentOutOfRangeException("Unknown token", token, null);
            }

            List<ClassifiedDocument<Document>> result = new List<ClassifiedDocument<Document>>();

            // Page size is checked only before each document, and one document can add several
            // rows (one per taxonomy match), so a page may exceed PageSize. An empty list is
            // returned only once the stream is exhausted.
            while (result.Count < this.PageSize && enumerator.MoveNext())
            {
                var item = this.sitClassifier;
                foreach (var tax in item.GetTaxList(enumerator.Current.Value))
                {
                    result.Add(new ClassifiedDocument<Document>(enumerator.Current.Key, 
                        tax.Key,
                        tax.Value));
                }
            }

            return result;
        }

        /// <summary>
        /// Calling CollectServerContent here is what fills the database list before GetStream
        /// iterates it.
        /// </summary>
        private string GetPath()
        {
            CollectServerContent();
            return $"{serverName}";
        }
        /// <summary>
        /// The database path is the server name followed by a separator from EncodedStrings.Decode
        /// and the unescaped database name.
        /// </summary>
        private string GetPath(string database)
        {
            return GetPath() + EncodedStrings.Decode(1630808099) + database;
        }


        private string GetPath(string database, string schema)
        {
            return GetPath(database) + EncodedStrings.Decode(1630808149) + EscapeName(schema);
        }

        /// <summary>
        /// Table paths always end in "/", and schema and table names are escaped.
        /// </summary>
        private string GetPath(string database, string schema, string table)
        {
            return string.Concat(
                GetPath(database),
                EncodedStrings.Decode(1630808772),
                EscapeName(schema),
                EncodedStrings.Decode(1630808507),
                EscapeName(table),
                "/");
        }

        /// <summary>
        /// Prefix test: true only when start is a leading part of url, under the supplied comparer.
        /// </summary>
        private bool IsMatchStart(string url, string start)
        {
            if (start.Length > url.Length)
                return false;
            return this.urlComparer.Equals(url.Substring(0, start.Length), start);
        }

        /// <summary>
        /// Compares just the shared prefix, so "srv" and "srv/db" match either way round, and an
        /// empty string matches anything.
        /// </summary>
        private bool AreMatch(string src1, string src2)
        {
            int minLen = Math.Min(src1.Length, src2.Length);
            return this.urlComparer.Equals(src1.Substring(0, minLen), src2.Substring(0, minLen));
        }

        /// <summary>
        /// Lazily evaluated: no snapshot access happens until the first MoveNext.
        /// </summary>
        private IEnumerable<KeyValuePair<Document, string[]>> GetStream(string startPath, int? dbId)
        {
            string serverPath = this.GetPath();
            // AreMatch lets startPath be either shorter than the server path or extend into a
            // database or table.
            if (string.IsNullOrEmpty(startPath) || AreMatch(serverPath, startPath))
            {
                foreach (var item in this.databaseIds)
                {
                    string dbPath = this.GetPath(item.Key.Name);
                    // Skips whole databases whose path cannot share a prefix with startPath,
                    // without opening their reader.
                    if (!string.IsNullOrEmpty(startPath) && !AreMatch(dbPath, startPath))
                        continue;
                    // dbId is compared with the database's page id, not its snapshot object id.
                    if(dbId.HasValue && item.Value != dbId.Value)
                        continue;
                    var dbReader = snapshotReader.GetDatabaseReader(item.Key.ObjectId.Id);
                    Dictionary<int, string> schemaNames = new Dictionary<int, string>();
                    foreach (var schema in dbReader.GetSchemas())
                    {
                        schemaNames[schema.ObjectId.Id] = schema.Name;
                    }
                    // Rebuilds the same table ids as ReadChildPages by counting from the database
                    // id.
                    int pageId = item.Value;
                    foreach (var table in dbReader.GetTables())
                    {
                        ++pageId;
                        string schemaName = schemaNames[table.ParentId.Id];
                        string tablePath = this.GetPath(item.Key.Name, schemaName, table.Name);
                        // Tables need the full prefix test, so only tables under startPath are
                        // returned.
                        if (!string.IsNullOrEmpty(startPath) && !IsMatchStart(tablePath, startPath))
                            continue;
                        DocumentIdInfo did = new DocumentIdInfo(item.Key.ObjectId.Id, table.ParentId.Id, table.ObjectId.Id);
                        DocumentNameInfo dni = new DocumentNameInfo(item.Key.Name, schemaName, table.Name);
                        var doc = new Document(item.Value, tablePath, pageId, did, dni);
                        // The name parts database, schema and table are what GetTaxList
                        // classifies.
                        yield return new KeyValuePair<Document, string[]>(doc, new string[]
                        {
                            item.Key.Name,
                            schemaName,
                            table.Name,
                        });
                    }
                }
            }
        }

        public ICollection<Source> ReadSources()
        {
            this.CollectServerContent();
            List<Source> result = new List<Source>();
            foreach (var pair in this.databaseIds)
            {
                // Each database's page id also serves as its source id.
                result.Add(new Source(pair.Value, this.GetPath(pair.Key.Name), 800));
            }
            return result;
        }

        public ICollection<Source> ReadSources(int typeId)
        {
            throw new NotSupportedException();
        }

        public ICollection<SourceStat> ReadSourceStats()
        {
            this.CollectServerContent();
            List<SourceStat> result = new List<SourceStat>();
            foreach (var kv in this.databaseIds)
            {
                var rdr  = this.snapshotReader.GetDatabaseReader(kv.Key.ObjectId.Id);
                Dictionary<int, string> schemaNames = new Dictionary<int, string>();
                foreach (var schema in rdr.GetSchemas())
                {
                    schemaNames[schema.ObjectId.Id] = schema.Name;
                }

                // Maps taxonomy id to a total summed over every table of this database; for
                // example counts 3 and 4 in two tables give 7.
                var stats = new Dictionary<int, int>();

                foreach (var table in rdr.GetTables())
                {
                    
                    foreach (var tax in sitClassifier.GetTableTaxStats(
                        kv.Key.Name, schemaNames[table.ParentId.Id], table.Name))
                    {
                        if(!stats.TryGetValue(tax.TaxonomyId, out int taxCount))
                        {
                            stats[tax.TaxonomyId] = tax.Count;
                        }
                        else
                        {
                            stats[tax.TaxonomyId] = tax.Count + taxCount;
                        }
                    }
                }

                foreach (var stat in stats)
                {
                    // Only taxonomies seen in at least one table produce a row.
                    result.Add(new SourceStat(srcId: kv.Value, taxId: stat.Key, count: stat.Value));
                }
            }
            return result;
        }

        private static string EscapeName(string name)
        {
            // Escaping keeps a slash inside a name from being read as a path delimiter such as the
            // trailing "/".
            string result = name.Replace("/", "%2F");
            return result;
        }

        /// <summary>
        /// Uses the runtime type, so a subclass reports its own name.
        /// </summary>
        public string ImplId => this.GetType().FullName;

        public ICollection<Ellavan.Common.DcLib.Taxonomy> ReadTaxonomies()
        {
            return sitClassifier.GetTaxonomies();
        }

        /// <summary>
        /// There is no finalizer, so with disposing false only the flag is set.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    foreach (var e in readDocumentsEnumerators.Values)
                    {
                        e.Dispose();
                    }
                    this.snapshotReader.Dispose();
                }

                disposed = true;
            }
        }
        public void Dispose()
        {
            Dispose(disposing: true);
        }

        /// <summary>
        /// Next is locked so that concurrent callers never get the same value; ids start at 0.
        /// </summary>
        private sealed class SequenceCounter
        {
            private int nextId = 0;
            private readonly object lockObject = new object();
            public SequenceCounter()
            {
            }

            public int Next()
            {
                lock (this.lockObject)
                {
                    return nextId++;
                }
            }

            public void Reset()
            {
                lock (this.lockObject)
                {
                    this.nextId = 0;
                }
            }
        }
    }
}
