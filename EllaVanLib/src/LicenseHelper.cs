// Part of EllaVanLib, missing from the tree and written from its callers (137 PENControl's licence link,
// 139 SCUserControl's licence notice): the product's licence dialog and the notice a console page shows
// for a licence of the product's older generation. The product's licensing is not in the tree: the
// dialog says so and changes nothing; the notice is a plain text.
using System.Windows.Forms;

namespace EllaVanLib
{
    public class LicenseHelper
    {
        private readonly string productName;

        public LicenseHelper(string productCode, string productName, string[] productCodes, bool showDialog, bool fullVersion, int major, int minor)
        {
            this.productName = productName;
        }

        public void CheckLicense()
        {
            MessageBox.Show("The licence of " + productName + " can't be checked or changed here: the product's licensing is not available.",
                productName, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>The notice; 139 links the 22 characters from 167 ("request a new licence.").</summary>
        public static string GetOldLicenseGenerationText(bool fullVersion)
        {
            return "This licence belongs to an earlier generation of the product and no longer unlocks this change reporter. "
                + "To go on using it with all of its features, you would need to request a new licence.";
        }
    }
}
