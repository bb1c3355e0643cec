/*
 * Adds a flag for whether prerelease module versions may be accepted.
 */
namespace Ellavan.Common.Powershell.Installer
{
    public class ModuleInstallationInfo : InstallationInfo
    {
        public bool AllowPrerelease { get; set; }
    }
}
