/*
 * Turns an InstallationInfo into Command objects for PackageManagement cmdlets. Install-Package
 * installs and Get-Package finds, Import-Module loads, and Get-PackageProvider -ListAvailable is
 * the post-install step. Only MinimumVersion is passed as a bound, with no maximum or prerelease
 * handling.
 */
using System.Management.Automation.Runspaces;
using Ellavan.Common.Powershell.ModuleInstallation.Exceptions;

namespace Ellavan.Common.Powershell.Installer
{
    public class PsPackageDependencyCommandBuilder : PsDependencyCommandBuilder<InstallationInfo>
    {
        public override Command BuildInstallCommand(InstallationInfo info)
        {
            var command = new Command("Install-Package");
            command.Parameters.Add("Name", info.Name);
            if(info.MinimumVersion != null)
            {
                command.Parameters.Add("MinimumVersion", info.MinimumVersion);
            }
            command.Parameters.Add("Force", false);
            command.Parameters.Add("ErrorAction", true);
            return command;
        }

        public override Command BuildUpdateCommand(InstallationInfo info)
        {
            // Packages have no update command: asking for one throws a ModuleException with
            // E_FAIL_UPDATE when the command is built, instead of returning a Command.
            throw new ModuleException(ErrorCode.E_FAIL_UPDATE, info.Name);
        }

        public override Command BuildGetCommand(InstallationInfo info)
        {
            var command = new Command("Get-Package");
            command.Parameters.Add("Name", info.Name);
            return command;
        }

        public override Command BuildImportCommand(InstallationInfo info)
        {
            var command = new Command("Import-Module");
            command.Parameters.Add("Name", info.Name);
            if (info.MinimumVersion != null)
            {
                command.Parameters.Add("MinimumVersion", info.MinimumVersion);
            }

            return command;
        }

        public override Command BuildAfterInstallationCommand(InstallationInfo info)
        {
            var command = new Command("Get-PackageProvider");
            // ListAvailable is added as a switch with no value.
            command.Parameters.Add("ListAvailable");
            return command;
        }
    }
}
