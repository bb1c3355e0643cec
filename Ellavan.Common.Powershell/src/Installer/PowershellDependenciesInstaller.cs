/*
 * Runs get, import, update, install and post-install commands against one runspace that is created
 * on first use. The commands are built by a command builder from a dependency description of type
 * T. Each public operation first calls Initialize, which runs only once. It creates and opens a
 * runspace with a DefaultHost, binds a PowerShell instance and a proxy to it, applies the
 * execution policy, and can make sure TLS 1.2 is enabled. Each operation then replaces the
 * PowerShell command list with one built command and invokes it. Failures are traced and rethrown
 * as ModuleException with an error code for that operation. Dispose releases the instance and
 * closes the runspace only after initialization.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using Ellavan.Common.Powershell.Host;
using Ellavan.Common.Powershell.ModuleInstallation.Exceptions;
using Ellavan.Common.Powershell.Properties;

namespace Ellavan.Common.Powershell.Installer
{
    public class PowershellDependenciesInstaller<T> : IDisposable where T: InstallationInfo
    {
        private readonly PsDependencyCommandBuilder<T> _commandBuilder;
        private PowershellProxy _powershellProxy;
        /// <summary>
        /// Set only at the end of Initialize, so an exception before that point leaves it false;
        /// the next public call then runs Initialize again, and Dispose does nothing.
        /// </summary>
        private bool _initialized = false;
        private PowerShell _powerShell;
        private Runspace _runspace;
        private readonly bool _useTls12;

        public PowershellDependenciesInstaller(PsDependencyCommandBuilder<T> commandBuilder, bool useTls12 = true)
        {
            _commandBuilder = commandBuilder;
            _useTls12 = useTls12;
        }

        private void Initialize()
        {
            if (_initialized)
                return;

            var hostUI = new DefaultHostUserInterface();
            _runspace = RunspaceFactory.CreateRunspace(new DefaultHost(hostUI));
            _runspace.Open();

            _powerShell = PowerShell.Create();
            _powerShell.Runspace = _runspace;
            _powershellProxy = new PowershellProxy(_powerShell);

            // This runs before any module command, so an exception from the policy check ends
            // initialization and the caller's operation.
            PowershellHelper.SetExecutionPolicy(_powerShell);

            // Any exception from the TLS check or setting is caught and logged as a warning, so
            // initialization goes on; the following information line is written whether or not the
            // check threw.
            if (_useTls12)
            {
                try
                {
                    bool isTls12Enabled = PowershellHelper.CheckTls12EnabledCommand(_powershellProxy);

                    if (!isTls12Enabled)
                    {
                        Trace.TraceInformation("Set Tls12" );
                        PowershellHelper.SetTls12Command(_powershellProxy);
                    }
                }
                catch
                {
                    Trace.TraceWarning("Error in Tls12 invocation");
                }

                Trace.TraceInformation("success Tls12 check");
            }

            _initialized = true;
        }

        /// <summary>
        /// Gets module.
        /// </summary>
        /// <param name="info">Module information.</param>
        /// <returns>PowerShell module.</returns>
        public ModuleInfo GetModule(T info)
        {
            // Returns the first result converted to ModuleInfo. An empty result and any exception
            // both fall through to the ModuleException with E_FAIL_GET. In that path the original
            // exception is only traced and not attached. For example, a query that finds no module
            // gives zero results and ends in that exception.
            Initialize();

            var psCommand = new PSCommand();

            try
            {
                psCommand.AddCommand(_commandBuilder.BuildGetCommand(info));
                // Assigning Commands replaces the list left by an earlier operation instead of
                // appending to it, so each call runs only its own command.
                _powerShell.Commands = psCommand;
                var response = PowershellHelper.Invoke(_powerShell);

                if (response.Result.Any())
                    return PsModuleInfoConverter.ConvertToPsModuleInfo(response.Result[0]);
            }
            catch (Exception ex)
            {
                Trace.TraceError("Error getting module: " + info.Name + ". Error: " + ex.Message);
            }

            throw new ModuleException(ErrorCode.E_FAIL_GET, Resources.PowershellGetModuleException);
        }

        /// <summary>
        /// Imports module in RunSpace.
        /// </summary>
        /// <param name="info">Module information.</param>
        public void ImportModule(T info)
        {
            Initialize();;

            var psCommand = new PSCommand();

            try
            {
                psCommand.AddCommand(_commandBuilder.BuildImportCommand(info));
                _powerShell.Commands = psCommand;
                PowershellHelper.Invoke(_powershellProxy);
            }
            catch (Exception ex)
            {
                Trace.TraceError("Error importing module: " + info.Name + ". Error: " + ex.Message);
                // The original exception and the module name are passed into the ModuleException.
                throw new ModuleException(ErrorCode.E_FAIL_IMPORT, ex.Message, ex, info.Name);
            }
        }

        /// <summary>
        /// Updates module in RunSpace.
        /// </summary>
        /// <param name="info">Module information.</param>
        public void Update(T info)
        {
            Initialize();

            var psCommand = new PSCommand();

            // The resource message is traced before the update runs, and the up-to-date line is
            // traced only if the invocation returns without throwing.
            var logString = Resources.PsDependenciesInstallerForceInstallaion;

            try
            {
                Trace.TraceInformation(logString);

                psCommand.AddCommand(_commandBuilder.BuildUpdateCommand(info));
                _powerShell.Commands = psCommand;
                PowershellHelper.Invoke(_powershellProxy);

                Trace.TraceInformation(info.Name + " is up-to-date.");
            }
            catch (Exception ex)
            {
                Trace.TraceError("Error in updating module: " + info.Name + ". Error: " + ex.Message);
                throw new ModuleException(ErrorCode.E_FAIL_UPDATE, ex.Message, ex, info.Name);
            }
        }

        /// <summary>
        /// Installs module.
        /// </summary>
        /// <param name="info">Module information.</param>
        public void Install(T info)
        {
            Initialize();

            var psCommand = new PSCommand();

            try
            {
                psCommand.AddCommand(_commandBuilder.BuildInstallCommand(info));
                _powerShell.Commands = psCommand;
                PowershellHelper.Invoke(_powershellProxy);

                var trace = info.Name + " is installed";

                Trace.TraceInformation(trace);
            }
            catch (Exception ex)
            {
                // The stack trace is included here, unlike the get, import and update paths.
                Trace.TraceError("Error in installing module: " + info.Name + ". Error: " + ex.Message + "\nStackTrace: " + ex.StackTrace);
                throw new ModuleException(ErrorCode.E_FAIL_INSTALL, ex.Message, ex, info.Name);
            }
        }

        public void AfterInstallationSetUp(T info)
        {
            Initialize();

            var psCommand = new PSCommand();

            try
            {
                // A null command from the builder means there is no post-install step; the method
                // then returns inside the try without invoking anything. Failures reuse the
                // E_FAIL_INSTALL code.
                var afterInstallationCmd = _commandBuilder.BuildAfterInstallationCommand(info);

                if (afterInstallationCmd == null)
                    return;

                psCommand.AddCommand(afterInstallationCmd);
                _powerShell.Commands = psCommand;
                PowershellHelper.Invoke(_powershellProxy);
            }
            catch (Exception ex)
            {
                Trace.TraceError("Error in after installation configuration" + info.Name + " being installed. Error: " + ex.Message + "\nStackTrace: " + ex.StackTrace);
                throw new ModuleException(ErrorCode.E_FAIL_INSTALL, ex.Message, ex, info.Name);
            }
        }

        /// <summary>
        /// The PowerShell instance is disposed before its runspace is closed; if Initialize never
        /// completed, there is nothing to release.
        /// </summary>
        public void Dispose()
        {
            if (!_initialized)
                return;

            _powerShell.Dispose();
            _runspace.Close();
        }
    }
}
