// Written from their caller (ItemReportPathProvider): the folder names of a Teams report's temp
// data, which are in no file, in their plainest form.
namespace Ellavan.O365.Spa.Sit.Snapshot.Processor.Teams
{
    internal static class Folders
    {
        public const string Objects = "Objects";
    }

    internal static class Names
    {
        public const string Reports = "Reports";
        public const string RawReports = "RawReports";
    }
}
