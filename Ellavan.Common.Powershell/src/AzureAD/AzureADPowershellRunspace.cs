/*
 * Opens local PowerShell runspaces for the MSOnline module. A static check reports whether the
 * module's connect command can be found, and Create builds a signed-in session wrapped in a
 * PowershellProxy. Both paths open a runspace on an empty DefaultHost, attach a PowerShell
 * instance and use _TestConnectMsolService for the availability test. Create must set the
 * execution policy and pass the module check before running its two setup commands. The last of
 * these signs in with the stored credentials. The runspace passes to the returned proxy only on
 * success; on failure it is disposed and closed here.
 */
using System;
using System.Diagnostics;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security;
using Ellavan.Common.Powershell.Host;

namespace Ellavan.Common.Powershell.AzureAD
{
    /// <summary>
    ///     AzureAD specific powershell helpers. Uses MSOnline module.
    /// </summary>
    internal class AzureADPowershellRunspace : IPowershellRunspace
    {
        /// <summary>
        /// Kept as given; Create turns them into a PSCredential for the final sign-in command.
        /// </summary>
        private readonly string _password;
        private readonly string _username;

        public AzureADPowershellRunspace(string username, string password)
        {
            _username = username;
            _password = password;
        }

        /// <summary>
        ///     Checks MSOnline module avaliability.
        /// </summary>
        public static bool IsMsOnlineModuleInstalled(bool connected = false)
        {
            Runspace runspace = null;
            PowerShell powershell = null;
            try
            {
                runspace = RunspaceFactory.CreateRunspace(new DefaultHost()); // empty HOST is required
                runspace.Open();
                powershell = PowerShell.Create();
                powershell.Runspace = runspace;

                // _TestConnectMsolService swallows its own exceptions and returns false, so the
                // catch below mainly sees failures from creating or opening the runspace.
                return _TestConnectMsolService(powershell, connected, false);
            }
            catch (Exception e)
            {
                Trace.TraceError(EllavanLocalization.db(394024529), e);
                throw;
            }
            finally
            {
                // Runs on both return and throw; the null checks cover a failure before either
                // object was assigned.
                if (powershell != null)
                {
                    powershell.Dispose();
                }

                if (runspace != null)
                {
                    runspace.Close();
                }
            }
        }

        /// <summary>
        ///     Test for Connect-MsolService availability.
        ///     If 'isUsToGccHighEnvironment' is 'true' than tries to find Connect-MsolService command
        ///     with AzureEnvironment params.
        ///     If module is successfully detected  then returns 'true' else 'false'.
        /// </summary>
        private static bool _TestConnectMsolService(PowerShell powershell, bool connected, bool isUsToGccHighEnvironment)
        {
            PSCommand command;
            PowershellResponse resp = default(PowershellResponse);
            // The connected flag only selects which command text is looked up; the rest of the
            // test command is identical.
            string testCommand = connected ? EllavanLocalization.db(394024620) : EllavanLocalization.db(394024637);
            try
            {
                command = new PSCommand();
                command.AddCommand(EllavanLocalization.db(394024579))
                    .AddArgument(testCommand)
                    .AddParameter(EllavanLocalization.db(394024692));

                if (isUsToGccHighEnvironment)
                {
                    command.AddParameter(EllavanLocalization.db(394024680));
                }

                powershell.Commands = command;

                resp = PowershellHelper.Invoke(powershell);
            }
            catch (Exception)
            {
                return false;
            }
            // A null response, a null result list or an empty result all mean not found; only at
            // least one returned object gives true.
            return resp != null && resp.Result != null && resp.Result.Count > 0;
        }

        public PowershellProxy Create()
        {
            Runspace result = RunspaceFactory.CreateRunspace(new DefaultHost()); // empty HOST is required
            result.Open();
            PowerShell powershell = PowerShell.Create();
            powershell.Runspace = result;
            PowershellProxy retval = new PowershellProxy(powershell);
            try
            {
                PowershellHelper.SetExecutionPolicy(powershell);

                // Checked inside the try, so the thrown MSOnlineModuleNotInstalledException still
                // reaches the cleanup below.
                if (!_TestConnectMsolService(powershell, false, false))
                {
                    throw new MSOnlineModuleNotInstalledException();
                }

                PSCommand command = new PSCommand();
                command.AddCommand(EllavanLocalization.db(394024662));
                // The parameter value is the same text the availability test uses when not
                // connected.
                command.AddParameter(EllavanLocalization.db(394024650), EllavanLocalization.db(394024637));

                powershell.Commands = command;
                PowershellHelper.Invoke(powershell);

                // A fresh PSCommand replaces the previous one, so the earlier setup command is not
                // run again with the sign-in.
                command = new PSCommand();
                command.AddCommand(EllavanLocalization.db(394024757));
                PSCredential credential = PowershellHelper.CreateCredential(_username, _password);
                command.AddParameter(EllavanLocalization.db(394024751), credential);
                powershell.Commands = command;
                PowershellHelper.Invoke(powershell);
            }
            catch (Exception e)
            {
                // The caller never receives these resources, so they are released here before the
                // original exception is rethrown.
                Trace.TraceError(EllavanLocalization.db(394024704), e);
                powershell.Dispose();
                result.Close();
                throw;
            }
            return retval;
        }

        public string Server { get; private set; }
    }
}
