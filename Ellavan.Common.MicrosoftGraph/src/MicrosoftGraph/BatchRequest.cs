namespace Ellavan.Common.MicrosoftGraph
{
	using System;

	public class BatchRequest
	{
		/// <summary>
		/// By default a follow-up next link is queried for this request. isSimpleBatchRequest and
		/// skipMs are the forms 102's group and Teams batch collectors call; both are kept on the
		/// request and nothing in the tree reads them yet.
		/// </summary>
		public BatchRequest(Guid requestId, string request, bool queryNextLink = true, bool isSimpleBatchRequest = false, bool skipMs = false)
		{
			this.RequestId = requestId;
			this.Request = request;
			this.QueryNextLink = queryNextLink;
			this.IsSimpleBatchRequest = isSimpleBatchRequest;
			this.SkipMs = skipMs;
		}

		#region Public properties

		public Guid RequestId { get; private set; }
		public string Request { get; private set; }
		public bool QueryNextLink { get; private set; }
		public bool IsSimpleBatchRequest { get; private set; }
		public bool SkipMs { get; private set; }

		#endregion

		#region Functions

		/// <summary>
		/// Copies the id, so a retried request keeps the same RequestId and its error count in the
		/// policy carries over between attempts.
		/// </summary>
		public BatchRequest Clone() => new(this.RequestId, this.Request, this.QueryNextLink, this.IsSimpleBatchRequest, this.SkipMs);

		#endregion
	}
}
