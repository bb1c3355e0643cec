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

        /// <summary>The product's picture on the page, in its panel (156's designers initialize it, 139's orders it among the panel's controls).</summary>
        protected PictureBox EllavanEMC;

        /// <summary>The page's licence line, in its panel (139's designer sets its font and size).</summary>
        protected LinkLabel license;

        public EllavanUserControl()
        {
            panel = new Panel { Size = System.Drawing.Size.Empty };
            EllavanEMC = new PictureBox();
            license = new LinkLabel { AutoSize = true };
            panel.Controls.Add(EllavanEMC);
            panel.Controls.Add(license);
            Controls.Add(panel);
        }

        public object LicenseClickSender { get; set; }

        /// <summary>Whether the page shows its licence notice (093's designer sets it).</summary>
        public bool ShowLicense { get; set; }
    }
}
