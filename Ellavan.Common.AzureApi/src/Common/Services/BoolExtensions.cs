/*
 * Maps a bool to its lowercase JSON literal text, which is kept in public static fields so other
 * code can use it.
 */
namespace Ellavan.Common.AzureApi.Common.Services
{
	internal static class BoolExtensions
	{
		public static readonly string TrueJsonLiteralName = "true";

		public static readonly string FalseJsonLiteralName = "false";

		internal static string ToJsonString(this bool boolValue)
		{
			if (boolValue)
			{
				return BoolExtensions.TrueJsonLiteralName;
			}
			return BoolExtensions.FalseJsonLiteralName;
		}
	}
}
