/*
 * Builds a PowershellProxy connected to a remote session through a local runspace. Create runs
 * three steps in order: New-PSSessionOption, then New-PSSession with that option, then
 * Import-PSSession of the new session into the local runspace. Each step feeds its first result
 * into the next. A successful proxy gets a Disposing handler that removes it from
 * ExchangeOnlineSession using the page size.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using Ellavan.Common.Powershell.Host;

namespace Ellavan.Common.Powershell.Exchange
{
    internal abstract class PowershellRunspace : IPowershellRunspace
    {
        private readonly string _uri;
        private readonly string _helpUri;
        /// <summary>
        /// Invoked once per Create; the same credential goes to both the host UI and New-PSSession.
        /// </summary>
        private readonly Func<PSCredential> _getCredential;
        private bool _allowRedirection = true;
        private AuthenticationMode _authenticationMode = AuthenticationMode.Basic;
        private readonly IEnumerable<string> _arguments;
        /// <summary>
        /// Used only when the proxy is disposed, as the argument to
        /// ExchangeOnlineSession.RemoveSession.
        /// </summary>
        private readonly int _pageSize;
        private string _server;

        protected PowershellRunspace(
            string uri, 
            string helpUri, 
            Func<PSCredential> getCredential, 
            string server, 
            int pageSize, 
            IEnumerable<string> arguments = null)
        {
            this._uri = uri;
            this._helpUri = helpUri;
            this._getCredential = getCredential;
            this.SetServerName(server);
            this._pageSize = pageSize;
            this._arguments = arguments;
        }

        public bool AllowRedirection
        {
            get => this._allowRedirection;
            set => this._allowRedirection = value;
        }

        public AuthenticationMode AuthenticationMode
        {
            get => this._authenticationMode;
            set => this._authenticationMode = value;
        }

        public PowershellProxy Create()
        {
            Trace.TraceInformation($"Starting to create Powershell proxy for {this._uri}.");

            var credential = this._getCredential();

            var defaultHost = new DefaultHost(new DefaultHostUserInterface(credential));
            var rs = RunspaceFactory.CreateRunspace(defaultHost);
            rs.Open();
            var powershell = PowerShell.Create();
            powershell.Runspace = rs;
            var proxy = new PowershellProxy(powershell);
            try
            {
                PowershellHelper.SetExecutionPolicy(powershell);

                var psCommand = new PSCommand();
                psCommand.AddCommand("New-PSSessionOption");
                // The default session options are used for the remote session.
                powershell.Commands = psCommand;
                // Result[0] is taken as the session option below, so this step must return at
                // least one object.
                var adServerSettingsResponse = PowershellHelper.Invoke(proxy);
                
                psCommand.Clear();
                psCommand.AddCommand("New-PSSession");
                // The helpUri value is sent as the session configuration name.
                psCommand.AddParameter("ConfigurationName", this._helpUri);
                psCommand.AddParameter("ConnectionUri", new Uri(this._uri));
                psCommand.AddParameter("Authentication", this.AuthenticationMode.ToString());
                psCommand.AddParameter("Credential", credential);
                if (this.AllowRedirection)
                {
                    psCommand.AddParameter("AllowRedirection");
                }
                psCommand.AddParameter("SessionOption", adServerSettingsResponse.Result[0]);
                powershell.Commands = psCommand;
                var newPsSessionResponse = PowershellHelper.Invoke(proxy);
                
                psCommand.Clear();
                psCommand.AddCommand("Import-PSSession");
                psCommand.AddParameter("Session", newPsSessionResponse.Result[0]);
                // With a null or empty list no CommandName is passed, and Import-PSSession imports
                // all commands the session exports.
                if (this._arguments != null && this._arguments.Any())
                {
                    psCommand.AddParameter("CommandName", this._arguments);
                }
                powershell.Commands = psCommand;
                PowershellHelper.Invoke(powershell);

                // Subscribed only after every step succeeds, so a failed Create never triggers
                // session removal.
                proxy.Disposing += this.OnDisposing;
            }
            catch (Exception ex)
            {
                // The runspace and PowerShell are released before the exception is rethrown; no
                // proxy is returned.
                Trace.TraceError("Location Create. Exception: {0} InnerException: ", ex);
                powershell.Dispose();
                rs.Close();
                throw;
            }

            return proxy;
        }

        public string Server => this._server;

        private void SetServerName(string server)
        {
            this._server = server;
        }

        /// <summary>
        /// Exceptions from RemoveSession are logged as warnings and swallowed, so they never escape
        /// the proxy's dispose.
        /// </summary>
        private void OnDisposing(object sender, EventArgs e)
        {
            var proxy = (PowershellProxy)sender;
            try
            {
                ExchangeOnlineSession.RemoveSession(proxy, this._pageSize);
            }
            catch (Exception ex)
            {
                Trace.TraceWarning("Exception when removing an item from the session factory: {0}", ex);
            }
        }
    }
}
