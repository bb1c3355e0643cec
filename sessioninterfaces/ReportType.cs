// Part of sessioninterfaces, written from its callers (092 QuickReportUserControl, SessionUserControl): the kind of report a
// quick report or a session page asks for; the callers set it from the report list's index (0 to 3). The names
// of the other two are not in the tree. Both pages list the same reports: the first is discretionary
// access, the third (index 2) non-unique access.
namespace sessioninterfaces
{
    public enum ReportType
    {
        DiscretionaryAccess = 0,
        NonUniqueAccess = 2
    }
}
