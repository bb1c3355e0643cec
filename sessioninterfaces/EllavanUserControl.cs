// Part of sessioninterfaces, missing from the tree and written from its callers, the change-reporter
// providers' console pages (090 ESCRUserControl): the base control of a provider page. The page hands
// it the object that stands behind a click on its licence link.
using System.Windows.Forms;

namespace sessioninterfaces
{
    public class EllavanUserControl : UserControl
    {
        public object LicenseClickSender { get; set; }
    }
}
