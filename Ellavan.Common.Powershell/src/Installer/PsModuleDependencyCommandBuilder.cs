/*
 * Turns a ModuleInstallationInfo into runspace Command objects for the PowerShellGet module
 * cmdlets. Optional parameters are added only when set: AllowPrerelease when it is true, and
 * version bounds when they are non-null. Install and import carry both version bounds, update
 * carries neither, and get passes only the name.
 */
using System.Management.Automation.Runspaces;

namespace Ellavan.Common.Powershell.Installer
{
    public class PsModuleDependencyCommandBuilder : PsDependencyCommandBuilder<ModuleInstallationInfo>
    {
        public override Command BuildInstallCommand(ModuleInstallationInfo info)
        {
            var command = new Command("Install-Module");
            command.Parameters.Add("Name", info.Name);
            if (info.AllowPrerelease)
            {
                command.Parameters.Add("AllowPreRelease", true);
            }
            if (info.MaximumVersion != null)
            {
                command.Parameters.Add("MaximumVersion", info.MaximumVersion);
            }
            if (info.MinimumVersion != null)
            {
                command.Parameters.Add("MinimumVersion", info.MinimumVersion);
            }
            // Force is always sent explicitly as false, and ErrorAction is sent with the value
            // true, the same as in the update command.
            command.Parameters.Add("Force", false);
            command.Parameters.Add("ErrorAction", true);
            return command;
        }

        public override Command BuildUpdateCommand(ModuleInstallationInfo info)
        {
            var command = new Command("Update-Module");
            command.Parameters.Add("Name", info.Name);
            if (info.AllowPrerelease)
            {
                command.Parameters.Add("AllowPreRelease", true);
            }
            command.Parameters.Add("Force", false);
            command.Parameters.Add("ErrorAction", true);
            return command;
        }

        /// <summary>
        /// Without ListAvailable, Get-Module reports only modules already imported into the
        /// session, so it finds the module only after an import.
        /// </summary>
        public override Command BuildGetCommand(ModuleInstallationInfo info)
        {
            var command = new Command("Get-Module");
            command.Parameters.Add("Name", info.Name);
            return command;
        }

        public override Command BuildImportCommand(ModuleInstallationInfo info)
        {
            var command = new Command("Import-Module");
            command.Parameters.Add("Name", info.Name);
            if (info.MinimumVersion != null)
            {
                command.Parameters.Add("MinimumVersion", info.MinimumVersion);
            }
            if (info.MaximumVersion != null)
            {
                command.Parameters.Add("MaximumVersion", info.MaximumVersion);
            }

            return command;
        }

        /// <summary>
        /// Modules need no post-install command, so null is returned instead of a Command.
        /// </summary>
        public override Command BuildAfterInstallationCommand(ModuleInstallationInfo info)
        {
            return null;
        }
    }
}
