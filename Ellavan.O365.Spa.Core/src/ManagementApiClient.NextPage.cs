// Written from its caller (ListContentNotifications): the part of ManagementApiClient that reads
// where the next page of a content listing is (the Management Activity API's NextPageUri header,
// as 037's SubscriptionContent reads it).
using System.Net;

internal sealed partial class ManagementApiClient
{
	private const string NextPageUriHeaderName = "NextPageUri";

	/// <summary>The address of the next page, or null on the last page.</summary>
	private static string GetNextPageUri(WebHeaderCollection headers)
	{
		return headers?[NextPageUriHeaderName];
	}
}
