/*
 * Caches backend object ids per securable target and nullable scope, writing a new object through
 * the data manager only on a cache miss, and separately collects ACL entries per item id and ACL
 * type. Subclasses build the object value to write via CreateObjectValue. The TryGet methods
 * return read-only wrappers over the live inner dictionaries, so later additions show through
 * them.
 */
using Ellavan.Common.SitLib.Upload.DataBase;
using Ellavan.Common.SitLib.Upload.DataBase.ConfRep;
using Ellavan.SQLA.Sit.Upload.DataBase.ConfRep;
using System.Collections.Generic;
using System.Collections.ObjectModel;

internal abstract class ConfRepObjectIdCache
{
	protected Dictionary<SecurableTarget, Dictionary<NullableKey<int>, int>> ValueIdsByKey = new Dictionary<SecurableTarget, Dictionary<NullableKey<int>, int>>();
	protected Dictionary<int, Dictionary<ConfRepACLType, ICollection<AclEntry>>> AclsByObjectType = new Dictionary<int, Dictionary<ConfRepACLType, ICollection<AclEntry>>>();
	protected BulkDataManager DataManager;
	/// <summary>
	/// Every inner id map uses this shared comparer, so scope keys, including null scope, match by
	/// it rather than by default equality.
	/// </summary>
	private static readonly NullableKeyComparer<int> KeyComparer = new NullableKeyComparer<int>();

	public void AddAcls(int acl_item_id, ICollection<AclEntry> subjects, ConfRepACLType type)
	{
		// Empty collections are skipped, so no empty entry is created for the item or type.
		if (subjects.Count == 0)
			return;
		if (!AclsByObjectType.TryGetValue(acl_item_id, out Dictionary<ConfRepACLType, ICollection<AclEntry>> dict))
		{
			dict = new Dictionary<ConfRepACLType, ICollection<AclEntry>>();
			AclsByObjectType.Add(acl_item_id, dict);
		}
		// The first collection for a type is stored as passed, not copied.
		if (!dict.TryGetValue(type, out ICollection<AclEntry> value))
			dict.Add(type, subjects);
		else
		{
			// A later batch goes into a new list rather than mutating the stored one; existing 2
			// plus 3 new entries gives a list of 5.
			List<AclEntry> list = new List<AclEntry>(value);
			list.AddRange(subjects);
			dict[type] = list;
		}
	}

	public bool TryGetAcls(int acl_item_id, out IDictionary<ConfRepACLType, ICollection<AclEntry>> value)
	{
		if (AclsByObjectType.TryGetValue(acl_item_id, out Dictionary<ConfRepACLType, ICollection<AclEntry>> dict))
		{
			value = new ReadOnlyDictionary<ConfRepACLType, ICollection<AclEntry>>(dict);
			return true;
		}
		else
		{
			value = null;
			return false;
		}
	}

	public bool TryGetIds(SecurableTarget od, out IDictionary<NullableKey<int>, int> dict)
	{
		if (ValueIdsByKey.TryGetValue(od, out Dictionary<NullableKey<int>, int> value))
		{
			dict = new ReadOnlyDictionary<NullableKey<int>, int>(value);
			return true;
		}
		else
		{
			dict = null;
			return false;
		}
	}

	public void AddId(int id, int? scope, SecurableTarget od)
	{
		if (!ValueIdsByKey.TryGetValue(od, out Dictionary<NullableKey<int>, int> dict))
		{
			dict = new Dictionary<NullableKey<int>, int>(KeyComparer);
			ValueIdsByKey.Add(od, dict);
		}
		// The first id recorded for a scope wins; later ids for it are ignored.
		if (!dict.ContainsKey((NullableKey<int>)scope))
			dict.Add((NullableKey<int>)scope, id);
	}

	public int GetOrWriteId(int? scope, SecurableTarget od)
	{
		if (!ValueIdsByKey.TryGetValue(od, out Dictionary<NullableKey<int>, int> dict))
		{
			dict = new Dictionary<NullableKey<int>, int>(KeyComparer);
			ValueIdsByKey.Add(od, dict);
		}
		// On a miss the object is written and its id cached, so each target and scope pair is
		// written once here.
		if (!dict.TryGetValue((NullableKey<int>)scope, out int value))
		{
			value = GetBackendObjectId(scope, od);
			dict.Add((NullableKey<int>)scope, value);
		}
		return value;
	}

	private int GetBackendObjectId(int? scope, SecurableTarget od)
	{
		IConfRepObjectValue2 value = this.CreateObjectValue(od, scope);
		// A scope is passed to the write only when it has a value.
		if (scope.HasValue)
			return DataManager.Write(value, scope.Value);
		else
			return DataManager.Write(value);
	}

	protected abstract IConfRepObjectValue2 CreateObjectValue(SecurableTarget od, int? scope);

	/// <param name="dataManager">Database helper object.</param>
	public ConfRepObjectIdCache(BulkDataManager dataManager)
	{
		DataManager = dataManager;
	}
}
