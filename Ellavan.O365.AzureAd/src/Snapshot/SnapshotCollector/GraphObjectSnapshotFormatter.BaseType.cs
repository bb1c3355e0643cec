// The lost half of GraphObjectSnapshotFormatter: the direct base type that IsDataContractOrIsItBaseType checks.
using System;

namespace Ellavan.O365.AzureAd.Snapshot.SnapshotCollector
{
	public partial class GraphObjectSnapshotFormatter<T>
	{
		private static Type GetBaseType(Type type)
		{
			return type.BaseType;
		}
	}
}
