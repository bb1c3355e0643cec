/*
 * Abstract base for builders that produce the install, update, get, import and post-install
 * PowerShell Command objects for a given InstallationInfo subtype.
 */
using System.Management.Automation.Runspaces;


namespace Ellavan.Common.Powershell.Installer
{
	public abstract class PsDependencyCommandBuilder<T> where T : InstallationInfo
	{
		public abstract Command BuildInstallCommand(T info);

		public abstract Command BuildUpdateCommand(T info);

		public abstract Command BuildGetCommand(T info);

		public abstract Command BuildImportCommand(T info);

		public abstract Command BuildAfterInstallationCommand(T info);
	}
}
