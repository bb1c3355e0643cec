using System.Collections.Generic;
using Ellavan.DDC.API;

/// <summary>
/// Two classifications are the same when they name the same taxonomy.
/// </summary>
internal sealed class IxdevoClassificationEqualityComparer : IEqualityComparer<IxdevoClassification>
{
	public bool Equals(IxdevoClassification x, IxdevoClassification y)
	{
		if (x == null || y == null)
			return ReferenceEquals(x, y);
		return x.TaxonomyId == y.TaxonomyId;
	}

	public int GetHashCode(IxdevoClassification obj)
	{
		return obj == null ? 0 : obj.TaxonomyId;
	}
}
