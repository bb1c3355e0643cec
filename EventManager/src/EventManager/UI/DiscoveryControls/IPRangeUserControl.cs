// Part of EventManager, missing from the tree and written from its caller AddScopeItemForm: the
// control that edits an IP-range source; its plainest working form (a start and an end address).
using System.Net;
using System.Collections.Generic;
using System.Windows.Forms;
using sessioninterfaces.ComputerCollectionTypes;

namespace EventManager.UI.DiscoveryControls
{
    public class IPRangeUserControl : UserControl, ISourceSelector
    {
        private readonly TextBox _tbStart = new TextBox { Left = 0, Top = 5, Width = 200 };
        private readonly TextBox _tbEnd = new TextBox { Left = 220, Top = 5, Width = 200 };

        public IPRangeUserControl()
        {
            Controls.Add(_tbStart);
            Controls.Add(_tbEnd);
        }

        public SharedObjectSource Source
        {
            get
            {
                IPAddress.TryParse(_tbStart.Text.Trim(), out var start);
                IPAddress.TryParse(_tbEnd.Text.Trim(), out var end);
                return new IPRangeSource
                {
                    IncludeRange = new IPRange { StartIP = new IP(start), EndIP = new IP(end ?? start) },
                    ExcludeRanges = new List<IPRange>()
                };
            }
        }

        public bool ValidateSource()
        {
            if (IPAddress.TryParse(_tbStart.Text.Trim(), out _) && IPAddress.TryParse(_tbEnd.Text.Trim(), out _))
                return true;
            MessageBox.Show(this, "Enter the first and the last IP address of the range.", Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            return false;
        }
    }
}
