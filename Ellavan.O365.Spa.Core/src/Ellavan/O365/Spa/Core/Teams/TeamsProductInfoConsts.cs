/*
 * Teams identifiers read by TeamsHelper and TeamsDataPathResolver; the fields are static but not
 * readonly.
 */
namespace Ellavan.O365.Spa.Core.Teams
{
	public static class TeamsProductInfoConsts
	{
		public static string TeamsCollectorId = "40505588-7D3B-44B3-A855-4025D92561C5";
		public static string TeamsShortTermFolder = "Teams";
		public static int TeamsProductCode = 59;
	}
}
