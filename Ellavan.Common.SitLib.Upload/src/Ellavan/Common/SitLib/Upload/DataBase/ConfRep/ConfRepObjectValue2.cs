/*
 * Bundles one computer object with its property values, ACL entries and an optional GUID, and sums
 * their byte sizes. ConfRepSecurityEntry is a mutable entry identified by subject, owning object,
 * permission id and owner level. Its Equals and GetHashCode use those same four fields, so equal
 * entries collapse in hash-based collections.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.Common.SitLib.Upload.DataBase.ConfRep
{
    public class ConfRepObjectValue2 : IConfRepObjectValue2
    {
        private IConfRepComputerObject confRepObject;

        public IConfRepComputerObject ConfRepObject
        {
            get { return this.confRepObject; }
            set { this.confRepObject = value; }
        }
        /// <summary>
        /// Starts as an empty list, so Size can iterate it even when no ACL collection was
        /// supplied.
        /// </summary>
        private List<IConfRepSecurityValue2> aclCollection = new List<IConfRepSecurityValue2>();

        public ICollection<IConfRepSecurityValue2> AclCollection
        {
            get { return this.aclCollection; }
            // Copies into a new list, so later changes to the caller's collection are not seen
            // here; passing null throws from the List constructor.
            set { this.aclCollection = new List<IConfRepSecurityValue2>(value); }
        }
        /// <summary>
        /// Stored by reference as given, possibly null, and not counted in Size.
        /// </summary>
        private ICollection<IConfRepObjectPropertyValue> propertyValues;

        public ICollection<IConfRepObjectPropertyValue> PropertyValues
        {
            get { return this.propertyValues; }
            set { this.propertyValues = value; }
        }
        private Guid? objectGuid;

        public Guid? ObjectGuid
        {
            get { return this.objectGuid; }
            set { this.objectGuid = value; }
        }
        /// <summary>
        /// Number of bytes for this object (not memory)
        /// </summary>
        public int Size
        {
            get
            {
                // Sums the object's size, each ACL entry's size and 16 bytes for a GUID when
                // present; for example, 88 + two entries of 20 + 16 = 144.
                var total = this.confRepObject == null ? 0 : confRepObject.Size;
                foreach (var sec in this.aclCollection)
                {
                    total += sec.Size;
                }
                if (this.objectGuid != null)
                    total += this.objectGuid.Value.ToByteArray().Length;
                return total;
            }
        }

        public ConfRepObjectValue2(IConfRepComputerObject crco, ICollection<IConfRepObjectPropertyValue> propertyValues)
        {
            this.confRepObject = crco;
            this.propertyValues = propertyValues;


        }
        public ConfRepObjectValue2(IConfRepComputerObject crco, ICollection<IConfRepObjectPropertyValue> propertyValues,
            Guid objectGuid)
            : this(crco, propertyValues)
        {
            this.objectGuid = objectGuid;


        }



        /// <summary>
        /// Goes through the AclCollection setter, so the entries are copied and a null collection
        /// throws.
        /// </summary>
        public ConfRepObjectValue2(IConfRepComputerObject crco, ICollection<IConfRepObjectPropertyValue> propertyValues,
            ICollection<Ellavan.Common.SitLib.Upload.DataBase.ConfRep.IConfRepSecurityValue2> aclCollection)
            :this(crco,propertyValues)
        {
            this.AclCollection = aclCollection;
        }
    }


    public class ConfRepSecurityEntry : IConfRepSecurityEntry
    {
        private int permissionObjectId;

        /// <summary>
        /// Leaves OwnerObjectId as Guid.Empty and OwnerLevel as 0, so such an entry equals another
        /// only if that one has the same defaults.
        /// </summary>
        public ConfRepSecurityEntry(Guid subjectId, int permissionObjectId)
        {
            SubjectId = subjectId;
            PermissionObjectId = permissionObjectId;
        }

        // The owner members below are 162's copy of this class (kept out of the build), added here
        // for 163's importer, which writes the owning object and its level with each entry.
        private System.Guid ownerObjectId = System.Guid.Empty;

        /// <summary>
        /// Defaults to 0 when the two-argument constructor is used.
        /// </summary>
        private int ownerLevel;

        public System.Guid OwnerObjectId
        {
            get
            {
                return ownerObjectId;
            }
            set
            {
                ownerObjectId = value;
            }
        }

        public int OwnerLevel
        {
            get
            {
                return ownerLevel;
            }
            set
            {
                ownerLevel = value;
            }
        }

        public ConfRepSecurityEntry(System.Guid subjectId, System.Guid ownerObjectId, int permissionObjectId, int ownerLevel)
        {
            SubjectId = subjectId;
            PermissionObjectId = permissionObjectId;
            OwnerObjectId = ownerObjectId;
            OwnerLevel = ownerLevel;
        }

        public override bool Equals(object other)
        {
            // Equality compares all four fields, and GetHashCode hashes the same four fields so
            // sets and dictionaries stay consistent.
            if (other is ConfRepSecurityEntry confRepSecurityEntry)
            {
                if (SubjectId == confRepSecurityEntry.SubjectId && OwnerObjectId == confRepSecurityEntry.OwnerObjectId && PermissionObjectId == confRepSecurityEntry.PermissionObjectId)
                {
                    return OwnerLevel == confRepSecurityEntry.OwnerLevel;
                }
                return false;
            }
            // Null and objects of other types reach this point, because the pattern match fails
            // for them.
            return false;
        }

        public override int GetHashCode()
        {
            // A tuple of the four compared fields, so entries that are equal hash alike.
            return new System.ValueTuple<System.Guid, System.Guid, int, int>(SubjectId, OwnerObjectId, PermissionObjectId, OwnerLevel).GetHashCode();
        }

        /// <summary>
        /// Settable after construction; changing this or any other compared field while the entry
        /// sits in a hash set or dictionary changes its hash, so lookups will no longer find it.
        /// </summary>
        public int PermissionObjectId
        {
            get { return this.permissionObjectId; }
            set { this.permissionObjectId = value; }
        }

        private Guid subjectId;

        public Guid SubjectId
        {
            get { return this.subjectId; }
            set { this.subjectId = value; }
        }
    }
}
