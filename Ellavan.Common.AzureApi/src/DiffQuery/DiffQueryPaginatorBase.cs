/*
 * Fetches one page of a diff query with a fixed sequence of steps. PerformDiffQuery gets headers
 * from the delta link, sends the request with them, reads the whole body into a string and passes
 * it to ParseResponse. Subclasses supply all three steps.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
namespace Ellavan.Common.AzureApi.DiffQuery
{
	public abstract class DiffQueryPaginatorBase : IDiffQueryPaginator
	{
		protected readonly IGraphApiConnection graphApiConnection;

		protected DiffQueryPaginatorBase(IGraphApiConnection graphApiConnection)
		{
			this.graphApiConnection = graphApiConnection;
		}

		public DiffQueryPage PerformDiffQuery(string deltaLink)
		{
			// The headers are built first because the request step takes them as an argument.
			Dictionary<string, string> diffQueryHeaders = this.GetDiffQueryHeaders(deltaLink);
			using (WebResponse diffQueryResponse = this.GetDiffQueryResponse(deltaLink, diffQueryHeaders))
			{
				using (Stream stream = diffQueryResponse.GetResponseStream())
				{
					using (StreamReader streamReader = new StreamReader(stream))
					{
						// Returning inside the usings disposes the reader, the stream and the
						// response only after parsing has finished.
						return this.ParseResponse(streamReader.ReadToEnd());
					}
				}
			}
		}

		protected abstract WebResponse GetDiffQueryResponse(string deltaLink, Dictionary<string, string> addHeaders = null);

		protected abstract Dictionary<string, string> GetDiffQueryHeaders(string deltaLink);

		protected abstract DiffQueryPage ParseResponse(string response);
	}
}
