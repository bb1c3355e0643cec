// Part of SCMLib as the Windows Server change-reporter provider (139) knows it, missing from the tree and
// written from 139's calls: the product edition, its licence and SCMLib's lost resource classes (their
// .resx files are not in the tree; the texts here are plain ones made from the names and from how 139
// uses them, the images are the system's).
using System.Drawing;
using ADCRLib.Providers;
using sessioninterfaces;

namespace SCMLib
{
    public enum EditionType
    {
        /// <summary>The edition of the Windows Server change reporter (its sessions: sessioninterfaces.eSessionProvider.EllaVanAuditor).</summary>
        EllaVanAuditor
    }

    /// <summary>
    /// The licence of an edition: the counter named after its session provider in the configuration store
    /// (\LicenseCounters\EllaVanAuditor, as the other change reporters' licences, ADCRLib LicenseHelperNMC).
    /// Nothing here makes or accepts a key: with no counter the edition is not licensed.
    /// </summary>
    public class ProductLicense
    {
        private readonly LicenseType type;

        public ProductLicense(EditionType edition)
        {
            bool isTrial = false;
            type = LicenseHelperNMC.IsThisProviderLicensed(eSessionProvider.EllaVanAuditor, ref isTrial);
        }

        /// <summary>True while the licence is current (full or trial).</summary>
        public bool CheckLicense()
        {
            return type == LicenseType.Full || type == LicenseType.Trial;
        }

        /// <summary>Licences of the product's older generation are not read here: never.</summary>
        public bool IsOldLicenseGeneration
        {
            get { return false; }
        }

        public bool IsLicenseExpiredSQLCR
        {
            get { return type == LicenseType.Expired; }
        }
    }

    public static class ResourcesEx
    {
        /// <summary>The script that makes the edition's reporting database.</summary>
        public static string DBScriptName { get { return "SCCR.sql"; } }
        /// <summary>The name of the provider (139) among a managed object's providers.</summary>
        public static string WSCR_PROVIDER_INST_PATH { get { return "Windows Server"; } }
        public static string SuccessStatus { get { return "Success"; } }
        public static string WarningStatus { get { return "Warning"; } }
        public static string ErrorStatus { get { return "Error"; } }
        public static Image Success { get { return SystemIcons.Information.ToBitmap(); } }
        public static Image Warning { get { return SystemIcons.Warning.ToBitmap(); } }
        public static Image Error { get { return SystemIcons.Error.ToBitmap(); } }
        public static string MessageBoxCaption { get { return "Windows Server Change Reporter"; } }
        public static string CannotRunCommandMessage { get { return "The command cannot be run."; } }
        public static string CannotOpenDialogMessage { get { return "The session cannot be shown."; } }
    }
}

namespace SCMLib.Properties
{
    public static class Resources
    {
        public static string STR_AGENTS_TOOLTIP
        {
            get { return "Agents installed on the servers collect their changes; without them the servers are read over the network."; }
        }
    }
}
