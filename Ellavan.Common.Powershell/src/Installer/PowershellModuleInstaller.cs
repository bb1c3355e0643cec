/*
 * Makes sure a dependency described by T is present and meets its minimum version, handing every
 * PowerShell step to the injected PowershellDependenciesInstaller. Install first tries an import,
 * and a ModuleException is taken to mean the dependency is not installed. In that case it
 * installs, imports again, runs an optional post-install step and logs the resulting version. If
 * the import works but the loaded version is below MinimumVersion, it runs an update and logs that
 * the host must restart. The installer passed in is disposed together with this object.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using Ellavan.Common.Powershell;
using Ellavan.Common.Powershell.ModuleInstallation.Exceptions;

namespace Ellavan.Common.Powershell.Installer
{
    public class PowershellModuleInstaller<T> : IDisposable where T : InstallationInfo
    {
        private readonly PowershellDependenciesInstaller<T> _installer;

        public PowershellModuleInstaller(PowershellDependenciesInstaller<T> installer)
        {
            _installer = installer;
        }

        public void Install(T info)
        {
            // A ModuleException from any call in this block, including GetModule or Update and not
            // only ImportModule, sends control to the install branch.
            try
            {
                //Throws exception if does not exists
                this._installer.ImportModule(info);
                var existsModule = this._installer.GetModule(info);
                if (info.MinimumVersion > existsModule.Version)
                {
                    this._installer.Update(info);
                    string message = string.Format(CultureInfo.CurrentCulture, "The package '{0}' was upgraded from version '{1}' to version '{2}'. Restart the powershell host to load it.",
                        info.Name, existsModule.Version, info.MinimumVersion);
                    Trace.TraceInformation(message);
                }
            }
            catch (ModuleException)
            {
                this._installer.Install(info);
                this._installer.ImportModule(info);
                try
                {
                    this._installer.AfterInstallationSetUp(info);
                }
                catch (Exception)
                {
                    const string warn =
                        "Installation post-processing step was failed with error, but this error considered as non-sufficient. Ignore error";
                    //Log warn
                    Trace.TraceWarning(warn);
                }

                var existsModule = this._installer.GetModule(info);
                Trace.TraceInformation(string.Format(CultureInfo.CurrentCulture, "The package '{0}' was installed. Package version: '{1}'",
                    info.Name, existsModule.Version));
            }
        }
        public void Dispose()
        {
            this._installer.Dispose();
        }
    }
}
