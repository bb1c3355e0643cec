/*
 * Matches snapshot objects whose type, read from an attribute of the object's data and mapped by
 * TypeManager, is one of a given set of type names.
 */
using System.Collections.Generic;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Snapshot;

internal sealed class ObjectTypeFilter : ISnapshotMatcher
{
	private readonly HashSet<string> objectTypes;

	public ObjectTypeFilter(IEnumerable<string> types)
	{
		// Null types gives an empty set, which matches nothing; lookups use the default,
		// case-sensitive string comparison.
		objectTypes = ((types == null) ? new HashSet<string>() : new HashSet<string>(types));
	}

	public bool Matches(SnapshotMapData data, string objectData)
	{
		if (data == null)
		{
			return false;
		}
		string objectAttribute = ADObject.GetObjectAttribute(objectData, ResourceStrings.GetString(-1403024125));
		return objectTypes.Contains(TypeManager.GetObjectType(objectAttribute));
	}
}
