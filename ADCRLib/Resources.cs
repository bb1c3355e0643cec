// Part of ADCRLib, missing from the tree and written from its callers (093 GPCRUserControl,
// ProviderWizardPage, ChangeReporterProvider): the library's resources (its VB "My.Resources" and
// ResourceEx), whose .resx files are not in the tree. Their values are plain texts made from the names and
// from how the code uses them; the link names are the ones the licence notices set (SupportLicenseChecker,
// Shared_Methods.GetLinkLabel).
using System.Drawing;
using System.Windows.Forms;

namespace ADCRLib.My
{
    public static class Resources
    {
        public static string MainCaption { get { return "EllaVan Change Reporter"; } }
        /// <summary>The name of a licence notice's sales link.</summary>
        public static string EllaVanTSC_EX { get { return "Sales"; } }
        /// <summary>The name of a licence notice's support link.</summary>
        public static string WhereToBuy { get { return "Support"; } }
        /// <summary>The GP change reporter's product code, for the support order page.</summary>
        public static string GPO { get { return "GPCR"; } }
        /// <summary>The product setting naming the folder of the product's programs.</summary>
        public static string DataPath { get { return "InstallPath"; } }
        public static string Audit_exe { get { return "AuditWizard.exe"; } }
        /// <summary>The audit tool's switches: the provider's id, then the console window's handle.</summary>
        public static string cr_guid { get { return "/guid:"; } }
        public static string win_handle_type { get { return " /hwnd:"; } }
        public static string FileNofounderr { get { return "The audit wizard was not found."; } }
        public static string FileNotFoundcapt { get { return "File not found"; } }
        /// <summary>Takes the error's text.</summary>
        public static string auditWizardUserControl_RunAuditButtonClickedEvent { get { return "The audit wizard failed: {0}"; } }
        /// <summary>Takes the agent's name and the product's name.</summary>
        public static string GPcrEnableProviderErrorMessage { get { return "The task is run by {0}. {1}will run it from now on."; } }
        /// <summary>Takes the provider's display name without GPCRHeadline.</summary>
        public static string GPCRWizardHeadline { get { return "Configure {0}"; } }
        /// <summary>The word taken out of the provider's display name in the wizard's headline.</summary>
        public static string GPCRHeadline { get { return "EllaVan"; } }
    }
}

namespace ADCRLib
{
    public static partial class ResourceEx
    {
        /// <summary>The GP change reporter's web code.</summary>
        public static string Gpcr { get { return "GPCR"; } }
    }
}

namespace ADCRLib.Controls.AdvancedFormControls
{
    /// <summary>The GP change reporter's advanced options (093): the SCOM integration.</summary>
    public class AdvancedGPCRUserControl : UserControl
    {
        private readonly CheckBox scomCheckBox = new CheckBox { Text = "Integrate with System Center Operations Manager", Location = new Point(8, 8), AutoSize = true };

        public AdvancedGPCRUserControl(bool scomIntegrationGPCR)
        {
            scomCheckBox.Checked = scomIntegrationGPCR;
            Size = new Size(360, 60);
            Controls.Add(scomCheckBox);
        }

        public bool bSCOMIntegrationGPCR
        {
            get { return scomCheckBox.Checked; }
        }
    }
}
