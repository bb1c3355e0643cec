// Written from its caller (ReportBuilder.convertErrorMessage): turns
// an error message into plain text. The other error views (090, 137) do that with 011's
// Shared_Methods.RemoveHTMLTags, which this points at.
using Ellavan.ADA.Common;

internal static class TextSanitizer
{
	internal static string ToPlainText(string text)
	{
		return Shared_Methods.RemoveHTMLTags(text);
	}
}
