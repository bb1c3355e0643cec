/*
 * Holds the parsed parts of one sub-response from a Graph batch call, tied to the BatchRequest
 * that produced it. The short constructor keeps only the raw JSON and leaves Status at 0 and
 * Headers and Body null, while the full one also fills the status, the headers and a
 * BatchResponseBody. BatchResponseBodyExtractor makes body extraction available through the
 * IJsonNodeExtractor interface.
 */
namespace Ellavan.Common.MicrosoftGraph
{
	using Ellavan.Common.AzureApi.JSON;
	using Ellavan.Common.MicrosoftGraph.Batching;
	using System.Collections.Generic;

	public class BatchResponse
	{
		public BatchResponse(BatchRequest request, JsonNode? originalResponse = null)
		{
			this.Request = request;
			this.OriginalResponse = originalResponse;
		}

		#region Public properties

		public BatchResponse(BatchRequest request, JsonNode response, int status, JsonNode headers, BatchResponseBody body) :
			this(request, response)
		{
			this.Status = status;
			this.Headers = headers;
			this.Body = body;
		}

		public BatchRequest Request { get; private set; }

		public int Status { get; private set; }

		public JsonNode? Headers { get; private set; }

		public BatchResponseBody? Body { get; private set; }

		public JsonNode? OriginalResponse { get; private set; }

		#endregion
	}

	public class BatchResponseBody
	{
		public BatchResponseBody() { }

		/// <summary>
		/// A null passed for any string becomes an empty string, and null values become an empty
		/// list. Only the parameterless constructor leaves Values null.
		/// </summary>
		public BatchResponseBody(bool error, string errorCode, string errorMessage,
			JsonNode? innerError, string odataContext, string odataNextLink, IEnumerable<JsonVal> values)
		{
			this.Error = error;
			this.ErrorCode = errorCode ?? string.Empty;
			this.ErrorMessage = errorMessage ?? string.Empty;
			this.InnerError = innerError;
			this.OdataContext = odataContext ?? string.Empty;
			this.OdataNextLink = odataNextLink ?? string.Empty;
			this.Values = values ?? new List<JsonVal>();
		}

		#region Public properties

		public bool Error { get; private set; }

		public string ErrorCode { get; private set; } = string.Empty;

		public string ErrorMessage { get; private set; } = string.Empty;

		public JsonNode? InnerError { get; private set; }

		public string OdataContext { get; private set; } = string.Empty;

		public string OdataNextLink { get; private set; } = string.Empty;

		public IEnumerable<JsonVal>? Values { get; private set; }

		#endregion
	}

	public class BatchResponseBodyExtractor : IJsonNodeExtractor
	{
		/// <summary>
		/// Delegates to BatchResponseHelper.TryExtractBody and returns its out value, ignoring the
		/// success flag.
		/// </summary>
		public JsonNode? Extract(JsonNode? jsonNode)
		{
			BatchResponseHelper.TryExtractBody(jsonNode, out var body);
			return body;
		}
	}
}
