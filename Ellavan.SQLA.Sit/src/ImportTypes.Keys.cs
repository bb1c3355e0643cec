// Written from their callers in the importer: the record of one securable written to the store
// (SecurableKey) and the database being imported as one segment (ImportContext), nested types of
// ImportTypes lost from Ellavan.SQLA.Sit. The decompiled callers read some fields under more than
// one getter name; each name is kept as a getter of the same field.
using Ellavan.Common.SitLib.Upload.Importer.Common;
using Ellavan.SQLA.Sit.ObjectModel;

internal partial class ImportTypes
{
    /// <summary>The store the importer writes objects and memberships to (CommonImporter's bulk data manager).</summary>
    protected Ellavan.Common.SitLib.Upload.DataBase.BulkDataManager ConfRepWriter => bdm;

    internal sealed class SecurableKey
    {
        private readonly ObjectId objectId;
        private readonly SecurableObjectId securableId;
        private readonly SecurableTarget target;
        private readonly ObjectId parentId;
        private readonly int? principalId;
        private int id;

        public SecurableKey(ObjectId objectId, SecurableObjectId securableId, SecurableTarget target, ObjectId parentId, int? principalId)
        {
            this.objectId = objectId;
            this.securableId = securableId;
            this.target = target;
            this.parentId = parentId;
            this.principalId = principalId;
        }

        /// <summary>The id the store gave the securable's node.</summary>
        public int GetId() => id;
        public void SetId(int value) => id = value;
        public void SetNodeId(int value) => id = value;

        public ObjectId GetObjectId() => objectId;

        public SecurableObjectId GetSecurableId() => securableId;

        public SecurableTarget GetTarget() => target;
        public SecurableTarget GetTargetClass() => target;

        /// <summary>The securable's parent (its schema for schema-scoped objects, its owner for credentials).</summary>
        public ObjectId GetParentId() => parentId;
        public ObjectId GetSchemaId() => parentId;
        public ObjectId GetOwnerId() => parentId;

        public int? GetPrincipalId() => principalId;
    }

    /// <summary>The server a segment belongs to: its id in the store and its name.</summary>
    internal sealed class SegmentServer
    {
        public SegmentServer(int id, string name)
        {
            Id = id;
            Name = name;
        }

        public int Id { get; }

        public string Name { get; }
    }

    /// <summary>One database of one server, imported as a segment (CommonImporter.ISegmentInfo).</summary>
    internal sealed class ImportContext : CommonImporter.ISegmentInfo
    {
        private readonly SegmentServer server;
        private readonly IReadOnlyDatabase database;

        public ImportContext(SegmentServer server, IReadOnlyDatabase database, string confObjectComputerName)
        {
            this.server = server;
            this.database = database;
            ConfObjectComputerName = confObjectComputerName;
        }

        public string ConfObjectComputerName { get; }

        public string SegmentIdString => GetServerName() + "\\" + GetDatabaseName();

        public SegmentServer GetServer() => server;
        public IReadOnlyDatabase GetDatabase() => database;
        public string GetServerName() => server.Name;
        public string GetDatabaseName() => database.Name;
        public string GetName() => database.Name;
        public string GetPath() => database.Path;
        public ObjectId GetObjectId() => database.ObjectId;

        /// <summary>The database and its server, as the importer's log lines name them.</summary>
        public string GetDescription() => GetDatabaseName() + " (" + GetServerName() + ")";
    }

    private sealed partial class PendingObjectEntry
    {
        /// <summary>An object not written: its path as the scope and its name as the label.</summary>
        public PendingObjectEntry(IReadOnlySitSecurableObject obj)
            : this(obj.ObjectId, obj.Path, obj.Name)
        {
        }
    }
}
