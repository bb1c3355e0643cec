/*
 * Makes sure the Exchange Online management PowerShell module is installed within a fixed version
 * range. InstallModule first tries to install that module directly. If that attempt throws
 * anything, it installs the PowerShell package management module and then retries once. A second
 * failure is traced and rethrown as a ModuleException.
 */
using Ellavan.O365.ExchangeOnlineResources;
using Ellavan.Common.Powershell.Installer;
using Ellavan.Common.Powershell.ModuleInstallation.Exceptions;
using System;
using System.Diagnostics;

namespace Ellavan.O365.MailboxAudit
{
    public class ExchangeOnlineModuleInstaller // public: 114's PsConnectionsCreator installs the module too
    {
        /// <summary>
        /// The accepted range is 3.0.0 through 3.5.1, with prerelease builds excluded. The same
        /// Name is passed into the ModuleException raised when installation finally fails.
        /// </summary>
        public static readonly ModuleInstallationInfo ExchangeOnlineModuleInfo = new ModuleInstallationInfo()
        {
            AllowPrerelease = false,
            Name = CollectorResources.ExchangeOnlineManagementModuleName,
            MinimumVersion = new Version("3.0.0"),
            MaximumVersion = new Version("3.5.1"),
        };

        /// <summary>
        /// Package management only sets a minimum version of 1.4.6, so any newer version satisfies
        /// it.
        /// </summary>
        public static readonly InstallationInfo PowershellPackageManagementInfo = new InstallationInfo()
        {
            Name = CollectorResources.PowershellPackageManagementModuleName,
            MinimumVersion = new Version("1.4.6"),
        };
        public void InstallModule()
        {
            using (var manager = new PowershellModuleInstaller<ModuleInstallationInfo>(new PowershellDependenciesInstaller<ModuleInstallationInfo>(new PsModuleDependencyCommandBuilder(), true)))
            {
                try
                {
                    manager.Install(ExchangeOnlineModuleInfo);
                }
                catch
                {
                    // The bare catch above sends any failure of the first attempt here. The
                    // package management installer is disposed by its using block before the
                    // Exchange module install is retried.
                    try
                    {
                        using (PowershellModuleInstaller<InstallationInfo> packageManefementInstaller = new PowershellModuleInstaller<InstallationInfo>(new PowershellDependenciesInstaller<InstallationInfo>(new PsPackageDependencyCommandBuilder(), true)))
                            packageManefementInstaller.Install(PowershellPackageManagementInfo);

                        manager.Install(ExchangeOnlineModuleInfo);
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceError($"Installation failed {ex}");
                        throw new ModuleException(ErrorCode.InvalidModuleVersion, CollectorResources.ExchangeOnlineManagementModuleNotFound, ex, ExchangeOnlineModuleInfo.Name);
                    }
                }
            }
        }
    }
}
