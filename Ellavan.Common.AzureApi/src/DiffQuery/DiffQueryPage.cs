namespace Ellavan.Common.AzureApi.DiffQuery
{
	/// <summary>
	/// One page of a delta query: the raw value text, the token for the next request and whether
	/// paging is finished.
	/// </summary>
	public class DiffQueryPage
	{
		private string deltaLink;

		private string value;

		private bool lastPage;

		/// <summary>
		/// Holds the query string cut from the response, token parameter included, not a full URL.
		/// </summary>
		public string DeltaLink
		{
			get
			{
				return this.deltaLink;
			}
			set
			{
				this.deltaLink = value;
			}
		}

		public string DiffQueryValue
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

		public bool LastPage
		{
			get
			{
				return this.lastPage;
			}
			set
			{
				this.lastPage = value;
			}
		}
	}
}
