// Namespace Reporting, which ReportUserControl imports (using Reporting;) but which no file of the tree
// declares and from which nothing is used: this empty class only lets the using stand.
namespace Reporting
{
    internal static class ReportingNamespace
    {
    }
}
