/*
 * Shared string settings for Teams: a collector id and an absolute Windows folder path for
 * short-term data.
 */
namespace Ellavan.O365.Spa.Core.Teams
{
    public static class Consts
    {
        public static string TeamsCollectorId = "Teams";
        public static string TeamsShortTermFolder = @"C:\ProgramData\Ellavan Auditor\TemporaryData\TeamsData";
    }
}
