/*
 * Opens a PowerShell session in a local runspace from certificate settings and removes it through
 * ExchangeOnlineSession.RemoveSessionV2 when the returned proxy is disposed. Create opens the
 * runspace and sets the execution policy. It then runs three steps in order through
 * ExecutionCallback: a command keyed by the thumbprint, an optional module import, and a connect
 * command. That last command receives the first object returned by the first step together with
 * the identity and URI values. Every step reuses the proxy's single PSCommand, which is cleared
 * before each call. The Disposing handler is attached only after all steps succeed.
 */
using System;
using System.Security;
using System.Diagnostics;
using Ellavan.Common.Powershell.Installer;
using System.Management.Automation;
using Ellavan.Common.Powershell.Host;
using System.Management.Automation.Runspaces;

namespace Ellavan.Common.Powershell.Exchange
{
    /// <summary>
    ///     Exchange online specific powershell helpers. ExchangeOnlineManagement module.
    /// </summary>
    internal class CertificatePowershellRunspace : IPowershellRunspace
    {
        /// <summary>
        /// Turns _moduleInstallationInfo into an import command; used only when that info was
        /// supplied.
        /// </summary>
        private readonly PsModuleDependencyCommandBuilder _CommandBuilder = new PsModuleDependencyCommandBuilder();
        private readonly string _connectionUri;
        private readonly string _organization;
        private readonly string _upn;
        private readonly int _certificateTumbprint;
        private readonly string _clientId;
        private readonly string _certificateFilePath;
        private readonly SecureString _certificateSecuredPassword;
        private readonly ModuleInstallationInfo _moduleInstallationInfo;

        /// <summary>
        /// Organization variant: the certificate file path and password stay null, so the connect
        /// command receives neither.
        /// </summary>
        public CertificatePowershellRunspace(string connectionUri, string organization, string upn, string clientId, int certificateTumbprint, ModuleInstallationInfo moduleInstallationInfo)
        {
            _connectionUri = connectionUri;
            _organization = organization;
            _upn = upn;
            _certificateTumbprint = certificateTumbprint;
            _clientId = clientId;
            _moduleInstallationInfo = moduleInstallationInfo;
        }

        /// <summary>
        /// File variant: organization and module info stay null, so no module is imported and no
        /// organization parameter is sent.
        /// </summary>
        public CertificatePowershellRunspace(string connectionUri, string certificateFilePath, string upn, string clientId,
            SecureString certificatePassword, int certificateTumbprint)
        {
            _connectionUri = connectionUri;
            _certificateFilePath = certificateFilePath;
            _certificateSecuredPassword = certificatePassword;
            _upn = upn;
            _clientId = clientId;
            _certificateTumbprint = certificateTumbprint;
        }

        public PowershellProxy Create()
        {
            Trace.TraceInformation(EllavanLocalization.db(394024785), _connectionUri);
            // The host is given a DefaultHostUserInterface instead of being left empty.
            Runspace runspace = RunspaceFactory.CreateRunspace(new DefaultHost(new DefaultHostUserInterface()));

            runspace.Open();
            var powershell = PowerShell.Create();
            powershell.Runspace = runspace;
            var proxy = new PowershellProxy(powershell);
            // Must be set before any step, because ExecutionCallback clears and refills Commands
            // rather than creating a new PSCommand.
            proxy.Commands = new PSCommand();

            try
            {
                PowershellHelper.SetExecutionPolicy(powershell);
                var runSpaceCommand = CreateRunSpaceCommand(proxy);
                ImportPowershellModuleIfRequired(proxy);
                // Result[0] must exist; if the first step returns no objects, the index throws and
                // the catch below releases the runspace.
                CreatePfxCertificateCommand(proxy, runSpaceCommand.Result[0]);
                // Subscribed last so a failed setup never triggers session removal; from here on,
                // disposing the proxy runs Proxy_Disposing.
                proxy.Disposing += Proxy_Disposing;
            }
            catch (Exception e)
            {
                Trace.TraceError(EllavanLocalization.db(394024881), e);
                powershell.Dispose();
                runspace.Close();
                throw;
            }
            return proxy;
        }

        public string Server => null;

        /// <summary>
        /// Clearing first makes each call run exactly one command instead of appending to the
        /// previous pipeline.
        /// </summary>
        private PowershellResponse ExecutionCallback(PowershellProxy powershell, Command cmd)
        {
            powershell.Commands.Clear();
            powershell.Commands.AddCommand(cmd);
            var resp = PowershellHelper.Invoke(powershell);
            return resp;
        }

        private PowershellResponse CreateRunSpaceCommand(PowershellProxy powershell)
        {
            var runSpaceCommand = new Command(EllavanLocalization.db(394024854));
            runSpaceCommand.Parameters.Add(EllavanLocalization.db(394024944), _certificateTumbprint);
            return ExecutionCallback(powershell, runSpaceCommand);
        }

        private void ImportPowershellModuleIfRequired(PowershellProxy powershell)
        {
            if (_moduleInstallationInfo != null)
            {
                Command cmd = _CommandBuilder.BuildImportCommand(_moduleInstallationInfo);
                ExecutionCallback(powershell, cmd);
            }
        }

        /// <summary>
        /// Optional values are added only when set, while upn, client id, connection URI and the
        /// object from the first step are always passed. new Uri throws on a null or malformed
        /// _connectionUri, which Create's catch handles.
        /// </summary>
        private void CreatePfxCertificateCommand(PowershellProxy powershell, PSObject runspace)
        {
            var cmd = new Command(EllavanLocalization.db(394024930));

            if (!string.IsNullOrEmpty(_organization))
            {
                cmd.Parameters.Add(EllavanLocalization.db(394024927), _organization);
            }

            if (!string.IsNullOrEmpty(_certificateFilePath))
            {
                cmd.Parameters.Add(EllavanLocalization.db(394023995), _certificateFilePath);
            }

            // An empty SecureString is treated the same as no password.
            if (_certificateSecuredPassword != null && _certificateSecuredPassword.Length > 0)
            {
                cmd.Parameters.Add(EllavanLocalization.db(394023957), _certificateSecuredPassword);
            }

            cmd.Parameters.Add(EllavanLocalization.db(394023951), _upn);
            cmd.Parameters.Add(EllavanLocalization.db(394024059), _clientId);
            cmd.Parameters.Add(EllavanLocalization.db(394024046), new Uri(_connectionUri));
            cmd.Parameters.Add(EllavanLocalization.db(394024002), runspace);

            ExecutionCallback(powershell, cmd);
        }

        /// <summary>
        /// Removal failures are logged as warnings and swallowed, so they never escape from
        /// disposing the proxy.
        /// </summary>
        private void Proxy_Disposing(object sender, EventArgs e)
        {
            var powershell = (PowershellProxy)sender;
            try
            {
                ExchangeOnlineSession.RemoveSessionV2(powershell, _certificateTumbprint);
            }
            catch (Exception ex)
            {
                Trace.TraceWarning(EllavanLocalization.db(394024120), ex);
            }
        }
    }
}
