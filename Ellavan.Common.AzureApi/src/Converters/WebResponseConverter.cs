using System.IO;
using System.Net;
using Ellavan.Common.AzureApi.MsGraph;
namespace Ellavan.Common.AzureApi.Converters
{
	/// <summary>
	/// Turns a raw web response into an MsGraphResponse by cutting strings out of the JSON text
	/// rather than parsing it.
	/// </summary>
	public class WebResponseConverter
	{
		public static MsGraphResponse ConvertWebResponseToMsGraphResponse(WebResponse response)
		{
			MsGraphResponse msGraphResponse = new MsGraphResponse();
			msGraphResponse.Content = WebResponseConverter.ReadResponseStream(response, out string nextLink);
			msGraphResponse.NextLink = nextLink;
			return msGraphResponse;
		}

		public static MsGraphResponse ConvertAsyncWebResponseToMsGraphResponse(AsyncWebResponce response)
		{
			MsGraphResponse msGraphResponse = new MsGraphResponse();
			msGraphResponse.Content = WebResponseConverter.ReadResponseStream(response.EndGetResponce(), out string nextLink);
			msGraphResponse.NextLink = nextLink;
			return msGraphResponse;
		}

		private static string ReadResponseStream(WebResponse response, out string nextLink)
		{
			string empty = string.Empty;
			// The whole body is read and the stream disposed before any parsing, so both
			// extractors work on the same string.
			using (Stream stream = response.GetResponseStream())
			{
				using (StreamReader streamReader = new StreamReader(stream))
				{
					empty = streamReader.ReadToEnd();
				}
			}
			nextLink = WebResponseConverter.ReadDeltaLinkFromResponseStream(empty);
			return WebResponseConverter.ReadContent(empty);
		}

		private static string ReadDeltaLinkFromResponseStream(string json)
		{
			// With no next-page marker the link is an empty string, never null, which callers can
			// treat as the last page.
			if (!json.Contains("@odata.nextLink"))
			{
				return string.Empty;
			}
			string text = "@odata.nextLink";
			// The start index points just past the opening quote of the value that follows the
			// colon after the marker, so the slice begins at the first character of the link.
			int start = json.IndexOf("\"", json.IndexOf(":", json.IndexOf(text, System.StringComparison.OrdinalIgnoreCase) + text.Length, System.StringComparison.Ordinal), System.StringComparison.Ordinal) + 1;
			// The slice ends at the closing quote of the value, so it covers only the link itself.
			int end = json.IndexOf("\"", start, System.StringComparison.Ordinal);
			return json.Substring(start, end - start);
		}

		private static string ReadContent(string json)
		{
			// Adding 8 skips the word "value" (5 characters) plus 3 more, for example the quote,
			// colon and next character, so the slice starts inside the array.
			int start = json.IndexOf("value", System.StringComparison.OrdinalIgnoreCase) + 8;
			// Adding 1 keeps the last closing bracket in the result, so the returned text ends
			// with the array's final "]".
			int end = json.LastIndexOf("]", System.StringComparison.OrdinalIgnoreCase) + 1;
			return json.Substring(start, end - start);
		}
	}
}
