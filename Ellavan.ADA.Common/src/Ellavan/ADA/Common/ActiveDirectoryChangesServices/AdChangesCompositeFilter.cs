/*
 * Combines filters into one that returns true as soon as any inner filter, checked in constructor
 * order, returns true; with no filters it returns false.
 */
namespace Ellavan.ADA.Common.ActiveDirectoryChangesServices
{
	using System.Collections.Generic;

	public class AdChangesCompositeFilter : IFilter<ADChangeElem>
	{
		private readonly List<IFilter<ADChangeElem>> filters = new List<IFilter<ADChangeElem>>();

		public AdChangesCompositeFilter(IEnumerable<IFilter<ADChangeElem>> filters)
		{
			this.filters.AddRange(filters);
		}

		public bool Filter(ADChangeElem change)
		{
			foreach (var filter in this.filters)
			{
				if (filter.Filter(change)) return true;
			}
			return false;
		}
	}
}
