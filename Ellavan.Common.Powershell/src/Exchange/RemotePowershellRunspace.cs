/*
 * Creates a PowerShell instance bound to a freshly opened runspace built from the stored server,
 * authentication mode and credentials.
 */
using System.Management.Automation;
using System.Management.Automation.Runspaces;

namespace Ellavan.Common.Powershell.Exchange
{
    internal class RemotePowershellRunspace
    {

        private string _serverName;
        private string _authenticationMode;
        private string _userName;
        private string _userPassword;

        public RemotePowershellRunspace(string serverName, string authenticationMode, string userName, string userPassword)
        {
            this._serverName = serverName;
            this._authenticationMode = authenticationMode;
            this._userName = userName;
            this._userPassword = userPassword;
        }
        #region public interface

        /// <summary>
        /// Every call opens a new runspace; the caller owns the returned PowerShell and its
        /// runspace and must dispose or close them.
        /// </summary>
        public PowerShell Create()
        {
            var runspace = PowershellHelper.CreateRunspace(this._serverName, this._authenticationMode, this._userName, this._userPassword);
            runspace.Open();
            var powershell = PowerShell.Create();
            // The runspace is attached first, so the policy is set in the remote runspace.
            powershell.Runspace = runspace;
            PowershellHelper.SetExecutionPolicy(powershell);
            return powershell;
        }

        #endregion
    }
}
