/*
 * Data holders for configuration-reporting records: an object with its identity fields, a property
 * value with a second, earlier value, an object value that bundles an object with property values
 * and access-control lists, and the access-control entries themselves. Several types report a Size
 * that sums rough byte counts of their string fields so callers can weigh records;
 * ConfRepObjectValue2 adds the ACL sizes to its object's size. Name and path are kept as UTF-8
 * byte arrays and decoded on each read, while the other strings are stored as given.
 */
using System.Text;
using Ellavan.Common.SitLib.Upload.DataBase.SRSConfigurationReporting;

namespace Ellavan.Common.SitLib.Upload.DataBase.ConfRep
{
	public class ConfRepObject2 : IConfRepObject2, IConfRepObject
	{
		private bool hidden;

		private string objectGuid;

		private byte[] objectNameBytes;

		private byte[] objectPathBytes;

		private string objectSid;

		private string objectType;

		private IConfRepSession session;

		private IConfRepItem item;

		public virtual int Size
		{
			get
			{
				// Fields are counted differently: the GUID at two bytes per character, name and
				// path by their UTF-8 byte length, and SID and type by character count. For
				// example, a 36-character GUID, name "abc" (3 bytes) and type "user" give 72 + 3 +
				// 4 = 79, and null fields add nothing.
				int totalSize = 0;
				if (objectGuid != null)
				{
					totalSize += 2 * objectGuid.Length;
				}
				if (objectNameBytes != null)
				{
					totalSize += objectNameBytes.Length;
				}
				if (objectPathBytes != null)
				{
					totalSize += objectPathBytes.Length;
				}
				if (objectSid != null)
				{
					totalSize += objectSid.Length;
				}
				if (objectType != null)
				{
					totalSize += objectType.Length;
				}
				return totalSize;
			}
		}

		public bool Hidden
		{
			get
			{
				return hidden;
			}
			set
			{
				hidden = value;
			}
		}

		public string ObjectGUID
		{
			get
			{
				return objectGuid;
			}
			set
			{
				objectGuid = value;
			}
		}

		public string ObjectName
		{
			get
			{
				if (objectNameBytes == null)
				{
					return null;
				}
				// A new string is decoded from the bytes on every read, so repeated reads allocate
				// each time.
				return Encoding.UTF8.GetString(objectNameBytes);
			}
			set
			{
				// Null stays null rather than being encoded, so the getter can return null back;
				// an empty string becomes an empty array and reads back as an empty string.
				if (value == null)
				{
					objectNameBytes = null;
				}
				else
				{
					objectNameBytes = Encoding.UTF8.GetBytes(value);
				}
			}
		}

		public string ObjectPath
		{
			get
			{
				if (objectPathBytes == null)
				{
					return null;
				}
				return Encoding.UTF8.GetString(objectPathBytes);
			}
			set
			{
				if (value == null)
				{
					objectPathBytes = null;
				}
				else
				{
					objectPathBytes = Encoding.UTF8.GetBytes(value);
				}
			}
		}

		public string ObjectSid
		{
			get
			{
				return objectSid;
			}
			set
			{
				objectSid = value;
			}
		}

		public string ObjectType
		{
			get
			{
				return objectType;
			}
			set
			{
				objectType = value;
			}
		}

		public IConfRepSession Session
		{
			get
			{
				return session;
			}
			set
			{
				session = value;
			}
		}

		public IConfRepItem Item
		{
			get
			{
				return item;
			}
			set
			{
				item = value;
			}
		}
	}
	/// <summary>
	/// Holds a property together with two strings, Value and BeforeValue, set by the constructor
	/// and writable afterwards.
	/// </summary>
	public class ConfRepObjectPropertyValue : IConfRepObjectPropertyValue
	{
		private IConfRepObjectProperty objectProperty;

		private string value;

		private string beforeValue;

		public IConfRepObjectProperty ObjectProperty
		{
			get
			{
				return objectProperty;
			}
			set
			{
				objectProperty = value;
			}
		}

		public string Value
		{
			get
			{
				return this.value;
			}
			set
			{
				this.value = value;
			}
		}

		public string BeforeValue
		{
			get
			{
				return beforeValue;
			}
			set
			{
				beforeValue = value;
			}
		}

		public ConfRepObjectPropertyValue(IConfRepObjectProperty ObjectProperty, string Value, string BeforeValue)
		{
			this.ObjectProperty = ObjectProperty;
			this.Value = Value;
			this.BeforeValue = BeforeValue;
		}
	}
	public class ConfRepObjectValue2 : IConfRepObjectValue2
	{
		private IConfRepObject2 confRepObject;

		/// <summary>
		/// Starts as an empty list so Size can iterate it even when no ACLs were supplied.
		/// </summary>
		private System.Collections.Generic.List<IConfRepSecurityValue2> aclList = new System.Collections.Generic.List<IConfRepSecurityValue2>();

		private System.Collections.Generic.ICollection<IConfRepObjectPropertyValue> propertyValueCollection;

		public IConfRepObject2 ConfRepObject
		{
			get
			{
				return confRepObject;
			}
			set
			{
				confRepObject = value;
			}
		}

		public System.Collections.Generic.ICollection<IConfRepSecurityValue2> AclCollection
		{
			get
			{
				return aclList;
			}
			set
			{
				// The setter copies the incoming items into a new list, so later changes to the
				// caller's collection do not show here; a null value throws ArgumentNullException
				// from the List constructor.
				aclList = new System.Collections.Generic.List<IConfRepSecurityValue2>(value);
			}
		}

		public System.Collections.Generic.ICollection<IConfRepObjectPropertyValue> PropertyValues
		{
			get
			{
				// Unlike the ACL collection, property values are kept as the same collection the
				// caller passed, not a copy.
				return propertyValueCollection;
			}
			set
			{
				propertyValueCollection = value;
			}
		}

		public int Size
		{
			get
			{
				// Property values are not counted; the total is the object's size plus each ACL
				// value's Size, which ConfRepSecurityValue2 reports as zero.
				int totalSize = ((confRepObject != null) ? confRepObject.Size : 0);
				foreach (IConfRepSecurityValue2 item in aclList)
				{
					totalSize += item.Size;
				}
				return totalSize;
			}
		}

		public ConfRepObjectValue2(IConfRepObject2 crco, System.Collections.Generic.ICollection<IConfRepObjectPropertyValue> propertyValues)
		{
			confRepObject = crco;
			propertyValueCollection = propertyValues;
		}

		public ConfRepObjectValue2(IConfRepObject2 crco, System.Collections.Generic.ICollection<IConfRepObjectPropertyValue> propertyValues, System.Collections.Generic.ICollection<IConfRepSecurityValue2> aclCollection)
			: this(crco, propertyValues)
		{
			AclCollection = aclCollection;
		}
	}
	public class ConfRepSecurityEntry : IConfRepSecurityEntry
	{
		private System.Guid subjectId;

		/// <summary>
		/// Defaults to Guid.Empty, so entries built with the two-argument constructor compare equal
		/// on this field.
		/// </summary>
		private System.Guid ownerObjectId = System.Guid.Empty;

		private int permissionObjectId;

		private int ownerLevel;

		public System.Guid SubjectId
		{
			get
			{
				return subjectId;
			}
			set
			{
				subjectId = value;
			}
		}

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

		public int PermissionObjectId
		{
			get
			{
				return permissionObjectId;
			}
			set
			{
				permissionObjectId = value;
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

		public ConfRepSecurityEntry(System.Guid subjectId, int permissionObjectId)
		{
			SubjectId = subjectId;
			PermissionObjectId = permissionObjectId;
		}

		public ConfRepSecurityEntry(System.Guid subjectId, System.Guid ownerObjectId, int permissionObjectId)
		{
			SubjectId = subjectId;
			PermissionObjectId = permissionObjectId;
			OwnerObjectId = ownerObjectId;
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
			// Matches any IConfRepSecurityEntry, not only this class, and requires all four fields
			// to be equal.
			if (other is IConfRepSecurityEntry confRepSecurityEntry)
			{
				if (SubjectId == confRepSecurityEntry.SubjectId && OwnerObjectId == confRepSecurityEntry.OwnerObjectId && PermissionObjectId == confRepSecurityEntry.PermissionObjectId)
				{
					return OwnerLevel == confRepSecurityEntry.OwnerLevel;
				}
				return false;
			}
			return false;
		}

		public override int GetHashCode()
		{
			// Hashes the same four fields Equals compares, so equal entries hash alike and the
			// type works as a dictionary or set key.
			return new System.ValueTuple<System.Guid, System.Guid, int, int>(SubjectId, OwnerObjectId, PermissionObjectId, OwnerLevel).GetHashCode();
		}
	}
	public class ConfRepSecurityValue2 : IConfRepSecurityValue2
	{
		private int aclType;

		private bool inherited;

		private System.Collections.Generic.ICollection<IConfRepSecurityEntry> securityEntries;

		public int AclType
		{
			get
			{
				return aclType;
			}
		}

		public bool Inherited
		{
			get
			{
				return inherited;
			}
		}

		public System.Collections.Generic.ICollection<IConfRepSecurityEntry> SecurityEntries
		{
			get
			{
				return securityEntries;
			}
		}

		public int Size
		{
			get
			{
				// Always zero, so ACLs add nothing to ConfRepObjectValue2.Size.
				return 0;
			}
		}

		public ConfRepSecurityValue2(int bai, bool inherited, System.Collections.Generic.ICollection<IConfRepSecurityEntry> acList)
		{
			aclType = bai;
			this.inherited = inherited;
			// Copies the entries into a new list; a null acList throws ArgumentNullException.
			securityEntries = new System.Collections.Generic.List<IConfRepSecurityEntry>(acList);
		}
	}
}
