using System.Collections.Generic;

namespace Ellavan.ADA.Common.EllavanLists
{
    /// <summary>
    /// Written from its callers (DataManipulation.LoadValueList, read into the collectors' smart
    /// error reporting): the rows of an error-report list, each row an entry matched like an omit-list
    /// row.
    /// </summary>
    public class ErrorReportContainer : BaseOmitContainer
    {
        public ErrorReportContainer(IEnumerable<string> items)
            : base(items)
        {
        }

        protected override ContainerItem Parse(string data)
        {
            return EllaVanListsUtils.ParseOmitListRow(data, false, true);
        }
    }
}
