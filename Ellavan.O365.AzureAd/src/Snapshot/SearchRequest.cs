/*
 * Holds the list of search criteria, which callers fill through the getter-only Criteria property.
 */
using System.Collections.Generic;

namespace Ellavan.O365.AzureAd.Snapshot
{
	public class SearchRequest
	{
		private readonly ICollection<SearchCriteria> criteria = new List<SearchCriteria>();

		public ICollection<SearchCriteria> Criteria
		{
			get
			{
				return criteria;
			}
		}
	}
}
