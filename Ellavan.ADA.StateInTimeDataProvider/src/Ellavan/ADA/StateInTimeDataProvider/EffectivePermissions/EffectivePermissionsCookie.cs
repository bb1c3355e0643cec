/*
 * Records where a read over effective-permission data stands: the schema object, the position in
 * its file, and the domain, scope and object identifiers. Each property maps to a named XML
 * element, and ToString mirrors the debugger display.
 */
using System;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Ellavan.ADA.StateInTimeDataProvider.EffectivePermissions
{
    [DebuggerDisplay("Schema = {SchemaObject}, DomainName = {DomainName}, FilePosition = {FilePosition}")]
    public class EffectivePermissionsCookie
    {
        private Guid id;
        /// <summary>
        /// Offset within the current schema object's file; cookies built by
        /// EffectivePermissionsManager start at 0.
        /// </summary>
        private long filePosition;
        private EffectivePermissionsSchema schema;
        private string domainName;
        /// <summary>
        /// Unset Guid fields stay Guid.Empty and the snapshot time stays DateTime.MinValue.
        /// </summary>
        private Guid managedObjectGuid;
        private Guid scopeItemId;
        private DateTime snapshotDateTime;
        /// <summary>
        /// Defaults to 1000 rows, so any cookie built from scratch, including one made when moving
        /// to the next schema object, gets this value.
        /// </summary>
        private int batchSize = 1000;

        public EffectivePermissionsCookie()
        {
        }

        [XmlElement("Id")]
        public Guid Id
        {
            get { return id; }
            set { id = value; }
        }

        [XmlElement("FilePosition")]
        public long FilePosition
        {
            get { return filePosition; }
            set { filePosition = value; }
        }

        [XmlElement("SchemaObject")]
        public EffectivePermissionsSchema SchemaObject
        {
            get { return schema; }
            set { schema = value; }
        }

        [XmlElement("DomainName")]
        public string DomainName
        {
            get { return domainName; }
            set { domainName = value; }
        }

        [XmlElement("ManagedObjectGuid")]
        public Guid ManagedObjectGuid
        {
            get { return managedObjectGuid; }
            set { managedObjectGuid = value; }
        }

        [XmlElement("ScopeItemId")]
        public Guid ScopeItemId
        {
            get { return scopeItemId; }
            set { scopeItemId = value; }
        }

        [XmlElement("SnapshotDateTime")]
        public DateTime SnapshotDateTime
        {
            get { return snapshotDateTime; }
            set { snapshotDateTime = value; }
        }

        [XmlElement("BatchSize")]
        public int BatchSize
        {
            get { return batchSize; }
            set { batchSize = value; }
        }

        public override string ToString()
        {
            return string.Format("Schema = {0}, DomainName = {1}, FilePosition = {2}",
                SchemaObject, DomainName, FilePosition);
        }
    }
}
