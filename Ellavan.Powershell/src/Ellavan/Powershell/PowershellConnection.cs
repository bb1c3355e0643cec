/*
 * Opens a PowerShell session to an Exchange server and imports its commands into a local
 * PowerShell instance. Open retries OpenConnection, and the pause before each new try grows.
 * OpenConnection builds and runs the session script, then runs import-pssession and marks the
 * connection Open. Only after that does CreateCommand hand out commands bound to the local
 * runspace. Dispose uses such a command to remove the remote session before disposing the
 * runspace, so it has to run while the state is still Open.
 */
using Ellavan.Common.Powershell;
using System;
using System.Diagnostics;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security;
using System.Text;
using System.Threading;

namespace Ellavan.Powershell
{
    /// <summary>
    /// The Powershell Connection
    /// </summary>
    public class PowershellConnection : IPowershellConnection
    {
        private readonly string _connectionString;
        /// <summary>
        /// The retry settings are used both by Open and by every PowershellCommand made in
        /// CreateCommand. Pauses are in seconds.
        /// </summary>
        private int _retryCount = 3;
        private int _retryPause = 60;
        private int _retryPauseDelta = 30;
        private PowerShell _psShell = null;
        private PSSession _session = null;
        private readonly string _username;
        private readonly SecureString _userpassword;

        /// <summary>
        /// Creates new Powershell Connection
        /// </summary>
        /// <param name="connectionString">The connection string used to connect to remote Exchange Server</param>
        /// <param name="username"></param>
        /// <param name="password"></param>
        public PowershellConnection(string connectionString, string username, SecureString password, int retrCnt = 3, int retrPause = 60, int retyrPDelta = 30)
        {
            _connectionString = connectionString;
            _retryCount = retrCnt;
            _retryPause = retrPause;
            _retryPauseDelta = retyrPDelta;
            _username = username;
            _userpassword = password;
        }

        private PowershellConnectionState _state;
        /// <summary>
        /// Static, so Dispose is serialized across every PowershellConnection instance, not only
        /// this one.
        /// </summary>
        private static object criticalSectionLocker = new object();

        /// <summary>
        /// Open the connection
        /// </summary>
        public void Open(string importCommands = "")
        {
            int cpn;
            var retryPause = _retryPause;

            // The loop ends early once the state becomes Open. With the defaults (3 tries, 60s
            // pause, 30s delta), try 1 fails and sleeps 60s, try 2 fails and sleeps 90s, and a
            // failure on try 3 is rethrown. A retry count of 0 or less runs no try at all.
            for (cpn = 1; cpn <= _retryCount && ConnectionState != PowershellConnectionState.Open; ++cpn)
            {
                try
                {
                    OpenConnection(importCommands);
                }
                catch (Exception ex)
                {
                    Trace.TraceError("Failed to open PS connection to Exchange server on try #{0}: {1}", cpn.ToString(), ex.ToString());
                    if (cpn == _retryCount)
                        throw;    //no more retries

                    Trace.TraceInformation("Sleeping for " + retryPause.ToString() + " seconds");
                    Thread.Sleep(retryPause * 1000);
                    retryPause += _retryPauseDelta;
                }
            }
        }

        private void OpenConnection(string importCommands)
        {
            // Does nothing unless the state is Closed. A failed try leaves the state Closed, so
            // the next try builds a fresh PowerShell instance.
            if (ConnectionState == PowershellConnectionState.Closed)
            {
                _psShell = PowerShell.Create();
                ExecutionPolicyManager.SetExecutionPolicy(_psShell);

                var scriptBuilder = new StringBuilder();
                // Credentials are used only when a user name is given and the password is not
                // empty. Otherwise the connection string alone is run as the script.
                if (!string.IsNullOrEmpty(_username) && _userpassword.Length > 0)
                {
                    Command commandToSetNullExecPolicy = new Command("set-executionpolicy");
                    commandToSetNullExecPolicy.Parameters.Add("Scope", "Process");
                    commandToSetNullExecPolicy.Parameters.Add("executionpolicy", "Unrestricted");
                    commandToSetNullExecPolicy.Parameters.Add("force","True");
                    _psShell.Commands.AddCommand(commandToSetNullExecPolicy);
                    // AddStatement puts set-variable in a separate statement after
                    // set-executionpolicy. The script can then read the credential as
                    // $UserCredential.
                    _psShell.Commands.AddStatement().AddCommand("set-variable").AddParameter("Name", "UserCredential").AddParameter("Value", new PSCredential(_username, _userpassword));

                    // Single quotes are doubled so the name stays inside a PowerShell
                    // single-quoted string. For example, O'Neil becomes 'O''Neil'.
                    scriptBuilder.Append(string.Format(@"$username = '{0}' " + Environment.NewLine, _username.Replace("'", "''")));                    
                    scriptBuilder.Append(_connectionString);
                    // This line reads $uri and $options, so the connection string placed before it
                    // is expected to define them.
                    scriptBuilder.Append("\r\n$Session = New-PSSession -ConnectionUri $uri -Credential $UserCredential -ConfigurationName Microsoft.Exchange -AllowRedirection -Authentication Negotiate -SessionOption $options\r\n");
                }
                else
                    scriptBuilder.Append(_connectionString);
                _psShell.AddScript(scriptBuilder.ToString());
                // The first object returned by the script is taken as the session. If the script
                // returns nothing, result[0] throws and Open counts that try as failed.
                var result = _psShell.Invoke<PSSession>();
                // Clearing the commands makes the next Invoke run only import-pssession, not the
                // session script again.
                _psShell.Commands.Clear();
                _session = result[0];

                Command importSession = new Command("import-pssession");
                importSession.Parameters.Add("Session", _session);

                // A comma list such as "Get-Mailbox,Get-User" restricts the import to those
                // cmdlets. An empty value imports all of them.
                if (!string.IsNullOrEmpty(importCommands))
                    importSession.Parameters.Add(new CommandParameter("CommandName", importCommands.Split(new char[] { ',' })));

                _psShell.Commands.AddCommand(importSession);

                Trace.TraceInformation("Executing 'import-pssession'");
                _psShell.Invoke();

                Trace.TraceInformation("Connected to the Exchange Server");

                Trace.TraceInformation("Exchange server Powershell Session InstanceId: " + _session.InstanceId.ToString());

                importSession.Parameters.Add("Session", _session);

                // The state is set to Open only after both invocations have succeeded.
                SetConnectionState(PowershellConnectionState.Open);
            }
        }

        public IPowershellCommand CreateCommand()
        {
            // Commands run on the local runspace that holds the imported cmdlets, and they share
            // this connection's retry settings.
            if (ConnectionState == PowershellConnectionState.Open)
                return new PowershellCommand(_psShell.Runspace,_retryCount, _retryPause, _retryPauseDelta);

            throw new PowershellException("Open connection first", new InvalidOperationException("Cannot create command - session is not operational"));
        }

        public RunspaceState State
        {
            get
            {
                // Reports the state of the remote session's runspace, which is separate from
                // ConnectionState. With no session, it reports Closed.
                if (_session == null || _session.Runspace == null)
                    return RunspaceState.Closed;

                return _session.Runspace.RunspaceStateInfo.State;
            }
        }

        private PowershellConnectionState ConnectionState
        {
            get { return _state; }
        }

        private void SetConnectionState(PowershellConnectionState Value)
        {
            _state = Value;
        }

        /// <summary>
        /// Dispose all the resources
        /// </summary>
        public void Dispose()
        {
            // Calling Dispose a second time finds the state Closed, so it only logs and sets
            // Closed again.
            lock (criticalSectionLocker)
            {
                Trace.TraceInformation("Disposing connection resources");
                Trace.TraceInformation("Current connection state " + ConnectionState.ToString());

                if (ConnectionState == PowershellConnectionState.Open)
                {
                    if (_session != null)
                    {
                        // CreateCommand needs the Open state, so the remote session is removed by
                        // its InstanceId before the state changes.
                        using (var command = CreateCommand())
                        {
                            Trace.TraceInformation("Closing the Session");
                            command.Execute(string.Format("Remove-PSSession {0}", _session.InstanceId));
                            Trace.TraceInformation("The Session has been closed");
                        }
                    }
                    if (_psShell != null)
                    {
                        Trace.TraceInformation("Disposing runspace");

                        // The runspace is disposed before the PowerShell instance that owns it.
                        _psShell.Runspace.Dispose();
                        _psShell.Dispose();

                        Trace.TraceInformation("Runspace has been disposed");
                    }
                }
                // The state is set to Closed even when the connection never opened, so a later
                // Open builds a new session.
                SetConnectionState(PowershellConnectionState.Closed);
                Trace.TraceInformation("Powershell Connection is closed");
            }
        }
    }
}
