/*
 * Writes batches of directory change records to the reporting database under one zero session id.
 * Each batch is sorted by object GUID so that all changes for an object are contiguous. They are
 * gathered into one pending object, which is saved when the GUID changes and again at the end of
 * the batch. Saving writes the object row, replaces its property values and applies added and
 * removed "member" principals. Object and property-value ids come from counters that are reloaded
 * from the database maxima for each batch and then incremented locally. Item and object-type ids
 * are cached across batches. InitializeChangesStoringSession must run before the first batch,
 * because it creates the object-type cache.
 */
using Ellavan.Common.Compression;
using Ellavan.Common.Services;
using Ellavan.Common.Services.Impersonation;
using Ellavan.Common.Services.Threading;
using Ellavan.Common.StateInTimeUpload;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using Ellavan.ADA.ActiveDirectory.Services;

namespace Ellavan.ADA.Common.DBReporting
{
	public class BulkCopyManager : SnapshotBulkCopyManager
	{
		/// <summary>
		/// Running id counters; each new row takes the counter plus one, so a loaded maximum of 41
		/// gives the next row id 42.
		/// </summary>
		private int lastObjectId = -1;

		private int lastPropertyValueId = -1;

		/// <summary>
		/// Stays -1 until the first batch fetches it. It is reset by
		/// InitializeChangesStoringSession.
		/// </summary>
		private int zeroSessionId = -1;

		/// <summary>
		/// Item names map to database ids and are compared ignoring case, so items whose names
		/// differ only in case share one id.
		/// </summary>
		private Dictionary<string, int> itemIds = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// Remains null until LoadObjectTypesAndProperties runs; keys are compared
		/// case-sensitively.
		/// </summary>
		private Dictionary<string, int> objectTypeIds;

		private Dictionary<string, ConfObjectPopertyRow> objectProperties;

		private Guid managedObjectGuid;

		public BulkCopyManager(string ConnectionString, string ManagedObject, Guid managedObjectId, IImpersonator impersonator)
			: base(ConnectionString, ManagedObject, managedObjectId, impersonator)
		{
			managedObjectGuid = managedObjectId;
		}

		/// <summary>
		/// When a property named by a key changes, the property named by its value is passed to
		/// UpdateDoubledProperty alongside it.
		/// </summary>
		private static readonly Dictionary<string, string> doubledProperties = new Dictionary<string, string>
		{
			{ "ou", "discretionaryACL" },
			{ "organizationalUnitName", "defaultSecurityDescriptor" },
			{ "deletedItemFlags", "ipsecFlags" }
		};

		/// <summary>
		/// The object row is written before its property values and memberships, using the next
		/// object id and the cached id of the change's item.
		/// </summary>
		private void SaveObject(IConfRepObject confRepObject)
		{
			int @event;
			lastObjectId = (@event = lastObjectId + 1);
			DatabaseOperator databaseOperator = DatabaseOperator;
			int managedObjectId = zeroSessionId;
			int originalObjectTypeId = GetItemId(confRepObject.Item);
			int sessionId = @event;
			databaseOperator.SafeAddObjectReturnId(managedObjectId, originalObjectTypeId, sessionId, confRepObject);
			foreach (IConfRepPropertyValue propertyValue in confRepObject.PropertyValues)
			{
				SavePropertyValues(propertyValue);
			}
			foreach (ConfRepReferencedPropertyValue referencedPropertyValue in confRepObject.ReferencedPropertyValues)
			{
				SaveMembership(referencedPropertyValue);
			}
		}

		/// <summary>
		/// On a cache miss the item is inserted under the zero session and its returned id is
		/// remembered, so each name is added at most once per instance.
		/// </summary>
		private int GetItemId(IConfRepItem item)
		{
			int value;
			if (!itemIds.TryGetValue(item.Name, out value))
			{
				value = DatabaseOperator.AddItem(item.Name, zeroSessionId);
				itemIds.Add(item.Name, value);
			}
			return value;
		}

		/// <summary>
		/// Unknown type names are inserted into the database and cached, so later lookups avoid the
		/// round trip.
		/// </summary>
		private int GetObjectTypeId(string objectTypeName)
		{
			if (objectTypeIds.ContainsKey(objectTypeName))
			{
				return objectTypeIds[objectTypeName];
			}
			int objectTypeId = DatabaseOperator.AddObjectTypeReturnId(objectTypeName);
			objectTypeIds.Add(objectTypeName, objectTypeId);
			return objectTypeId;
		}

		public override void SaveChangesToDatabase(List<IConfRepChange> ChangesList, ICancellationToken cancellationToken = null)
		{
			ConfRepObject confRepObject = null;
			// An empty list returns without opening a connection.
			if (ChangesList.Count > 0)
			{
				try
				{
					Trace.TraceInformation("BulkCopyManager.SaveChangesToDatabase: Number of changes in a session to process: {0}", new object[1] { ChangesList.Count.ToString() });
					OpenConnection();
					IConfRepSession session = ChangesList[0].Session;
					IConfRepItem item = ChangesList[0].Item;
					// The zero session id is fetched only once per instance, so later batches
					// reuse it until InitializeChangesStoringSession clears it.
					if (zeroSessionId == -1)
					{
						zeroSessionId = DatabaseOperator.GetZeroSessionId(sManagedObject, 1, managedObjectGuid);
					}
					// The id counters are reloaded on every batch, so rows written since the
					// previous batch are accounted for.
					LoadObjectsMaxId();
					LoadPropertyValuesMaxId();
					// Sorting by GUID keeps each object's changes together, which the grouping
					// below depends on.
					foreach (IConfRepChange item2 in from i in ChangesList
						orderby i.ObjectGUID
						select i)
					{
						if (cancellationToken != null)
						{
							cancellationToken.ThrowIfCancellationRequested();
						}
						// A change carries either a plain value or a referenced (membership)
						// value; whichever is present supplies the object's GUID and type.
						IConfRepPropertyInfo confRepPropertyInfo = ((IConfRepPropertyInfo)item2.Value) ?? item2.ReferencedValue;
						TraceHelper.TraceVerbose("SnapshotBulkCopyManager.statement3:  [ + ; change type={0}", item2.ObjectChangeType);
						TraceHelper.TraceVerbose("SnapshotBulkCopyManager.statement3:  [ + ; v.Session.SessionDate ={0}", item2.Session.SessionDate);
						TraceHelper.TraceVerbose("SnapshotBulkCopyManager.statement3:  [ + ; value.ObjectGUID = {0}", confRepPropertyInfo.ObjectGUID);
						TraceHelper.TraceVerbose("SnapshotBulkCopyManager.statement3:  [ + ; value.ObjectType.ObjectTypeName = {0}", confRepPropertyInfo.ObjectType.ObjectTypeName);
						TraceHelper.TraceVerbose("SnapshotBulkCopyManager.statement3:  [ + ; value.ObjectProperty.ObjectOriginalPropertyName = {0}", confRepPropertyInfo.ObjectProperty.ObjectOriginalPropertyName);
						TraceHelper.TraceVerbose("SnapshotBulkCopyManager.statement3:  [ + ; value.ObjectProperty.ObjectPropertyName = {0}", confRepPropertyInfo.ObjectProperty.ObjectPropertyName);
						if (confRepObject == null)
						{
							confRepObject = new ConfRepObject(item2.Session, item2.Item, confRepPropertyInfo.ObjectType.ObjectTypeName, item2.ObjectName, confRepPropertyInfo.ObjectGUID, item2.ObjectPath, item2.ObjectSid);
						}
						else if (confRepObject.ObjectGUID != item2.ObjectGUID)
						{
							SaveObject(confRepObject);
							confRepObject = new ConfRepObject(session, item, confRepPropertyInfo.ObjectType.ObjectTypeName, item2.ObjectName, confRepPropertyInfo.ObjectGUID, item2.ObjectPath, item2.ObjectSid);
						}
						// Change type 2 deletes the object and its direct memberships at once. The
						// pending object is dropped, so it is never saved and a later change for
						// the same GUID starts a fresh one.
						if (item2.ObjectChangeType == 2)
						{
							DatabaseOperator.RemoveObject(zeroSessionId, confRepPropertyInfo.ObjectGUID);
							DatabaseOperator.RemoveMembership(zeroSessionId, GetItemId(item), new Guid(confRepPropertyInfo.ObjectGUID), MembershipType.Direct);
							confRepObject = null;
						}
						else if (item2.Value != null)
						{
							IConfRepPropertyValue value = item2.Value;
							TraceHelper.TraceVerbose("value.value = {0}", value.BeforeValue);
							TraceHelper.TraceVerbose("value.BeforeValue = {0}", value.Value);
							if (item2.ObjectChangeType == 1)
							{
								confRepObject.PropertyValues.Add(value);
							}
							else if (item2.ObjectChangeType == 3)
							{
								if (doubledProperties.ContainsKey(value.ObjectProperty.ObjectOriginalPropertyName))
								{
									DatabaseOperator.UpdateDoubledProperty(zeroSessionId, value, doubledProperties[value.ObjectProperty.ObjectOriginalPropertyName]);
								}
								// For an OU whose distinguishedName changes, the old DN with a
								// trailing comma is passed along with the old and new DNs. For
								// example, "OU=A,DC=x" gives the prefix "OU=A,DC=x,".
								if (StringExtensions.EqualsCaseInsensitive(value.ObjectProperty.ObjectOriginalPropertyName, "distinguishedName") && !string.IsNullOrEmpty(value.BeforeValue) && !string.IsNullOrEmpty(value.Value) && StringExtensions.EqualsCaseInsensitive(value.ObjectType.ObjectTypeName, "OrganizationalUnit"))
								{
									DatabaseOperator.UpdatePath(value.ObjectProperty.ObjectOriginalPropertyName, value.BeforeValue + ",", value.BeforeValue, value.Value, zeroSessionId);
								}
								confRepObject.PropertyValues.Add(value);
								// The type test here is a case-sensitive substring match, while
								// the property names "ou" and "organizationalUnitName" are
								// compared ignoring case.
								if (value.ObjectType.ObjectTypeName.Contains("OrganizationalUnit") && (string.Compare(value.ObjectProperty.ObjectOriginalPropertyName, "ou", ignoreCase: true) == 0 || string.Compare(value.ObjectProperty.ObjectOriginalPropertyName, "organizationalUnitName", ignoreCase: true) == 0))
								{
									DatabaseOperator.UpdateOrganizationUnitPaths(value, zeroSessionId);
								}
							}
						}
						else if (item2.ReferencedValue != null)
						{
							IConfRepReferencedPropertyValue referencedValue = item2.ReferencedValue;
							TraceHelper.TraceVerbose("    [membership] Membership counter: {0}", referencedValue.AddedPrincipals.Count + referencedValue.RemovedPrincipals.Count);
							// Only "member" references are queued for saving; other referenced
							// properties in the batch are dropped.
							if (Ellavan.Common.Services.StringExtensions.EqualsOrdinalIgnoreCase(referencedValue.ObjectProperty.ObjectOriginalPropertyName, "member"))
							{
								confRepObject.ReferencedPropertyValues.Add(referencedValue);
							}
						}
					}
					// The last object has no following GUID change to trigger its save, so it is
					// flushed here.
					if (confRepObject != null)
					{
						SaveObject(confRepObject);
					}
				}
				finally
				{
					// Errors while closing are swallowed so that an exception from the batch
					// itself is the one that propagates.
					try
					{
						DatabaseOperator.CloseConnection();
					}
					catch
					{
					}
				}
			}
		}

		public void InitializeChangesStoringSession()
		{
			lastObjectId = -1;
			lastPropertyValueId = -1;
			zeroSessionId = -1;
			LoadObjectTypesAndProperties();
		}

		private void LoadObjectsMaxId()
		{
			OpenConnection();
			lastObjectId = DatabaseOperator.GetObjectsMaxIds(zeroSessionId);
		}

		private void LoadPropertyValuesMaxId()
		{
			OpenConnection();
			lastPropertyValueId = DatabaseOperator.GetPropertyValuesMaxIds(zeroSessionId);
		}

		/// <summary>
		/// For both tables, column 1 is the name key and column 0 the id; when a name repeats, the
		/// first row wins.
		/// </summary>
		private void LoadObjectTypesAndProperties()
		{
			OpenConnection();
			objectTypeIds = new Dictionary<string, int>();
			DataTable dataTable = DatabaseOperator.ReadConfObjectTypes();
			if (dataTable != null)
			{
				foreach (DataRow row in dataTable.Rows)
				{
					if (!objectTypeIds.ContainsKey(row[1].ToString()))
					{
						objectTypeIds[row[1].ToString()] = Convert.ToInt32(row[0]);
					}
				}
			}
			objectProperties = new Dictionary<string, ConfObjectPopertyRow>();
			DataTable dataTable2 = DatabaseOperator.ReadConfObjectProperties();
			if (dataTable2 == null)
			{
				return;
			}
			foreach (DataRow row2 in dataTable2.Rows)
			{
				if (!objectProperties.ContainsKey(row2[1].ToString()))
				{
					int originPropertyId = Convert.ToInt32(row2[0].ToString());
					objectProperties.Add(row2[1].ToString(), new ConfObjectPopertyRow(originPropertyId, row2[1].ToString(), row2[2].ToString()));
				}
			}
		}

		private List<string> SplitPropertyValues(IConfRepPropertyValue propertyValue)
		{
			// The value is split on the whole three-character separator, so "a*|*b" yields "a"
			// and "b", and a lone '*' or '|' inside a value is kept.
			string text = "*|*";
			string value = propertyValue.Value;
			List<string> list = new List<string>();
			if (!propertyValue.ObjectProperty.IsSingleValued)
			{
				if (!string.IsNullOrEmpty(value))
				{
					string[] collection = value.Split(new string[1] { text }, StringSplitOptions.None);
					list.AddRange(collection);
				}
			}
			else
			{
				list.Add(value);
			}
			return list;
		}

		/// <summary>
		/// For a user principal, the flag sent to the database is true when this group's GUID
		/// equals the user's primary group.
		/// </summary>
		private void SaveMembership(ConfRepReferencedPropertyValue referencedValue)
		{
			if (Ellavan.Common.Services.StringExtensions.EqualsOrdinalIgnoreCase(referencedValue.ObjectProperty.ObjectOriginalPropertyName, "member"))
			{
				Guid right = new Guid(referencedValue.ObjectGUID);
				foreach (SecurityPrincipal removedPrincipal in referencedValue.RemovedPrincipals)
				{
					User user = removedPrincipal as User;
					if (user == null)
					{
						DatabaseOperator.RemoveMember(zeroSessionId, GetItemId(referencedValue.Item), new Guid(referencedValue.ObjectGUID), removedPrincipal.Guid, false);
					}
					else
					{
						DatabaseOperator.RemoveMember(zeroSessionId, GetItemId(referencedValue.Item), new Guid(referencedValue.ObjectGUID), removedPrincipal.Guid, right == user.PrimaryGroup);
					}
				}
				foreach (SecurityPrincipal addedPrincipal in referencedValue.AddedPrincipals)
				{
					// A principal without an object type uses the shorter AddMember overload,
					// which passes neither the member's type id nor the primary-group flag.
					if (string.IsNullOrEmpty(addedPrincipal.ObjectType))
					{
						DatabaseOperator.AddMember(zeroSessionId, GetItemId(referencedValue.Item), new Guid(referencedValue.ObjectGUID), GetObjectTypeId(referencedValue.ObjectType.ObjectTypeName), addedPrincipal.Guid);
						continue;
					}
					User user2 = addedPrincipal as User;
					if (user2 == null)
					{
						DatabaseOperator.AddMember(zeroSessionId, GetItemId(referencedValue.Item), new Guid(referencedValue.ObjectGUID), GetObjectTypeId(referencedValue.ObjectType.ObjectTypeName), addedPrincipal.Guid, GetObjectTypeId(addedPrincipal.ObjectType), false);
						continue;
					}
					DatabaseOperator.AddMember(zeroSessionId, GetItemId(referencedValue.Item), new Guid(referencedValue.ObjectGUID), GetObjectTypeId(referencedValue.ObjectType.ObjectTypeName), addedPrincipal.Guid, GetObjectTypeId(addedPrincipal.ObjectType), right == user2.PrimaryGroup);
				}
			}
		}

		/// <summary>
		/// Existing values for the property are removed first, so an empty multi-valued property is
		/// simply cleared. When the removal reports an origin property id of -1, nothing is added.
		/// </summary>
		private void SavePropertyValues(IConfRepPropertyValue propertyValue)
		{
			int @event;
			List<string> list = SplitPropertyValues(propertyValue);
			int valueIndex = 0;
			DatabaseOperator.RemoveMultiPropertyValues(zeroSessionId, propertyValue, out var originPropertyId, out var originMultivaluedPropertyId);
			if (originPropertyId != -1)
			{
				// A single value is stored at index 0. Several values are numbered from 1: with
				// the counter at 10, "a*|*b" stores "a" as id 11 at index 1 and "b" as id 12 at
				// index 2.
				if (list.Count == 1)
				{
					DatabaseOperator databaseOperator = DatabaseOperator;
					int managedObjectId = zeroSessionId;
					int propertyId = originPropertyId;
					int multivaluedPropertyId = originMultivaluedPropertyId;
					lastPropertyValueId = (@event = lastPropertyValueId + 1);
					databaseOperator.AddMultiPropertyValue(managedObjectId, propertyId, multivaluedPropertyId, @event, 0, propertyValue.ObjectProperty.ObjectOriginalPropertyName, propertyValue.ObjectProperty.ObjectPropertyName, list[0]);
					return;
				}
				foreach (string item in list)
				{
					DatabaseOperator databaseOperator2 = DatabaseOperator;
					int managedObjectId2 = zeroSessionId;
					int itemPropertyId = originPropertyId;
					int value = originMultivaluedPropertyId;
					lastPropertyValueId = (@event = lastPropertyValueId + 1);
					databaseOperator2.AddMultiPropertyValue(managedObjectId2, itemPropertyId, value, @event, ++valueIndex, propertyValue.ObjectProperty.ObjectOriginalPropertyName, propertyValue.ObjectProperty.ObjectPropertyName, item);
				}
			}
		}
	}
}
