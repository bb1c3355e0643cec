// Part of sessioninterfaces, missing from the tree and written from its callers, the change-reporter
// providers' console pages (090 ESCRUserControl): the base control of a provider page. The page hands
// it the object that stands behind a click on its licence link.
using System.Windows.Forms;

namespace sessioninterfaces
{
    public class EllavanUserControl : UserControl
    {
        /// <summary>The page's background panel, behind the page's own controls (156's designers size it).</summary>
        protected Panel panel;

        /// <summary>The page's error marks beside its inputs (156's designers initialize it).</summary>
        protected ErrorProvider EllavanEMC;

        public EllavanUserControl()
        {
            panel = new Panel { Size = System.Drawing.Size.Empty };
            EllavanEMC = new ErrorProvider();
            Controls.Add(panel);
        }

        public object LicenseClickSender { get; set; }

        /// <summary>Whether the page shows its licence notice (093's designer sets it).</summary>
        public bool ShowLicense { get; set; }
    }
}
