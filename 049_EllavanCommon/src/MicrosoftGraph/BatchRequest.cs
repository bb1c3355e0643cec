namespace Ellavan.Common.MicrosoftGraph
{
	using System;

	public class BatchRequest
	{
		/// <summary>
		/// By default a follow-up next link is queried for this request.
		/// </summary>
		public BatchRequest(Guid requestId, string request, bool queryNextLink = true)
		{
			this.RequestId = requestId;
			this.Request = request;
			this.QueryNextLink = queryNextLink;
		}

		#region Public properties

		public Guid RequestId { get; private set; }
		public string Request { get; private set; }
		public bool QueryNextLink { get; private set; }

		#endregion

		#region Functions

		/// <summary>
		/// Copies the id, so a retried request keeps the same RequestId and its error count in the
		/// policy carries over between attempts.
		/// </summary>
		public BatchRequest Clone() => new(this.RequestId, this.Request, this.QueryNextLink);

		#endregion
	}
}
