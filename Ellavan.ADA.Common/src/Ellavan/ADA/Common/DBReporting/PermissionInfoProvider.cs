/*
 * Resolves the object type of an effective-access entry into display records of GUID, name and
 * kind, using the schema and the extended-rights collection given at construction. PermissionInfo
 * holds one such record, and Resolve chooses its lookups by the object type's level.
 */
using System;
using System.Collections.ObjectModel;
using Ellavan.Common.ActiveDirectory;
using Ellavan.Common.EffectiveAccess;
using Ellavan.ADA.Common.Configurations;

namespace Ellavan.ADA.Common.DBReporting
{
	public class PermissionInfo
	{
		private System.Guid rightsGuid;
		private string stmDisplayName;
		private SchemaObjectType type;
		public Guid Guid
		{
			get {
				return this.rightsGuid;
			}
			set {
				this.rightsGuid = value;
			}
		}

		public string Name
		{
			get {
				return this.stmDisplayName;
			}
			set {
				this.stmDisplayName = value;
			}
		}

		public SchemaObjectType Type
		{
			get {
				return this.type;
			}
			set {
				this.type = value;
			}
		}
	}

	public class PermissionInfoProvider
	{
		private ActiveDirectorySchema _schema;
		private ControlAccessRightsCollection _configuration;

		public PermissionInfoProvider(ActiveDirectorySchema schema, ControlAccessRightsCollection configuration)
		{
			this._schema = schema;
			this._configuration = configuration;
			return;
		}

		public Collection<PermissionInfo> Resolve(ObjectTypeEffectiveAccess access)
		{
			Collection<PermissionInfo> list = new Collection<PermissionInfo>();

			// Class and Property levels each add one record taken from the schema lookup.
			if (access.ObjectType.Level == ObjectTypeLevel.Class)
			{
				SchemaClass schemaClass = this._schema.FindClass(access.ObjectType.ObjectId);
				list.Add(new PermissionInfo()
				{
					Guid = schemaClass.SchemaGuid,
					Name = schemaClass.Name,
					Type = SchemaObjectType.Class
				});
			}
			else if (access.ObjectType.Level == ObjectTypeLevel.Property)
			{
				SchemaProperty schemaProperty = this._schema.FindProperty(access.ObjectType.ObjectId);
				list.Add(new PermissionInfo()
				{
					Guid = schemaProperty.SchemaGuid,
					Name = schemaProperty.Name,
					Type = SchemaObjectType.Property
				});
			}
			else if (access.ObjectType.Level == ObjectTypeLevel.RightsOrPropertySet)
			{
				// At this level the GUID may name a schema class, control access rights, or both,
				// so the class is added only when found and each matching right follows it.
				SchemaClass schemaClass = this._schema.FindClass(access.ObjectType.ObjectId);
				if (schemaClass != null)
				{
					list.Add(new PermissionInfo()
					{
						Guid = schemaClass.SchemaGuid,
						Name = schemaClass.Name,
						Type = SchemaObjectType.Class
					});
				}

				foreach (ControlAccessRight right in this._configuration.GetExtendedRightsByGuid(access.ObjectType.ObjectId))
				{
					// The right's type is cast directly, so the numeric values of the two enums
					// must line up.
					list.Add(new PermissionInfo()
					{
						Guid = right.RightsGuid,
						Name = right.DisplayName,
						Type = (SchemaObjectType)right.Type
					});
				}
			}

			// A level other than the three handled here yields an empty collection.
			return list;
		}
	}
}
