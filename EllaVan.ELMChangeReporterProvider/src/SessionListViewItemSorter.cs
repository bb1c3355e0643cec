// The session page's sorter, lost from the tree and written from its caller (SessionUserControl): sorts
// the list's items by the text of the clicked column, in the chosen order.
using System.Collections;
using System.Windows.Forms;

namespace EllaVan.ELMChangeReporterProvider
{
    public class SessionListViewItemSorter : IComparer
    {
        public int SortColumn { get; set; }

        public SortOrder Order { get; set; } = SortOrder.None;

        public int Compare(object x, object y)
        {
            if (Order == SortOrder.None)
                return 0;
            int result = string.Compare(Text((ListViewItem)x), Text((ListViewItem)y), System.StringComparison.CurrentCultureIgnoreCase);
            return Order == SortOrder.Ascending ? result : -result;
        }

        private string Text(ListViewItem item)
        {
            return SortColumn < item.SubItems.Count ? item.SubItems[SortColumn].Text : string.Empty;
        }
    }
}
