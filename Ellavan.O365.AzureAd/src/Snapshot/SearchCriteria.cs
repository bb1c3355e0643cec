/*
 * Pairs one searched attribute with a value held in a Variant. CreateObjectIdCriteria builds a
 * criterion that matches on object id.
 */
namespace Ellavan.O365.AzureAd.Snapshot
{
	using System;

	public class SearchCriteria
	{
		private SearchedAttribute searchedAttribute;

		/// <summary>
		/// There is no setter, so callers change the value through this same Variant instance.
		/// </summary>
		private readonly Variant value = new Variant();

		public SearchedAttribute SearchedAttribute
		{
			get
			{
				return searchedAttribute;
			}

			set
			{
				this.searchedAttribute = value;
			}
		}

		public Variant Value
		{
			get
			{
				return value;
			}
		}

		public static SearchCriteria CreateObjectIdCriteria(Guid objectId)
		{
			var result = new SearchCriteria { SearchedAttribute = SearchedAttribute.ObjectId };
			result.Value.SetValue(objectId);

			return result;
		}
	}
}
