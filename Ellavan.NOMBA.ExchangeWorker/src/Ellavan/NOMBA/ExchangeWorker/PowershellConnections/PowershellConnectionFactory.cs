/*
 * Opens a remote PowerShell connection to the Exchange server named in the collect params, then
 * loads two cmdlet modules that sit next to the running executable into that session before
 * returning it. The retry count, the fail pause and the pause increment are read from registry
 * readers and passed to the connection. ExchangeWorker.Signal is called before connecting and
 * again once the connection has opened.
 */
namespace Ellavan.NOMBA.ExchangeWorker.PowershellConnections
{
    using System.Diagnostics;
    using System.IO;

    using Ellavan.NOMBA.ExchangeWorker.MailboxAuditLogCollector;
    using Ellavan.Powershell;
    using Ellavan.Powershell.Exchange;

    internal sealed class PowershellConnectionFactory : IPowershellConnectionFactory
    {
        /// <summary>
        /// Creates and opens connection
        /// </summary>
        public IPowershellConnection Create(CollectParams param, bool allowRedirection)
        {
            // The retry count is read once per call, while the fail pause and its increment are
            // read just before the connection object is built.
            int retryCount = global::NOMBA.NombaRegistryKeys.ReadPowershellRetryCount();
            ExchangeWorker.Signal();
            Trace.TraceInformation("Creating Powershell connection");
            Exchange2010ConnectionStringBuilder csb = new Exchange2010ConnectionStringBuilder(allowRedirection);
            csb.ComputerName = param.serverFQDN;
            csb.UserName = param.userName;
            csb.Password = param.userPwd;
            // The loop condition is false and the body ends in a return, so the body runs exactly
            // once.
            do
            {
                int cnt = retryCount;
                int failPause = global::NOMBA.NombaRegistryKeys.ReadPowershellFailPause();
                int increment = global::NOMBA.NombaRegistryKeys.ReadPowershellFailPauseDelta();
                IPowershellConnection ps = new Ellavan.Powershell.PowershellConnection(csb.ConnectionString, param.userName, Ellavan.Common.Services.Security.SecureStringServices.StringToSecureString(param.userPwd), cnt, failPause, increment);
                ps.Open("Import Exchange2007 Remote Session cmdlets");
                ExchangeWorker.Signal();
                // Module paths are built from the directory of the process executable, not from
                // the working directory.
                string currentDir = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);

                // Constants.SingleQuote goes on both sides of the combined path, so the path
                // reaches the import command as one quoted argument.
                string strPath = Constants.SingleQuote + Path.Combine(currentDir, Constants.PruningCmdletName) + Constants.SingleQuote;
                // Only the pruning import appends Constants.InPruningSession to the command; the
                // move-copy import below does not.
                string command = $"{Constants.ImportCmdlet} {strPath}{Constants.InPruningSession}";
                Trace.TraceInformation($"{Constants.TraceStringFormat} {command}");
                ps.CreateCommand().Execute(command);
                strPath = Constants.SingleQuote + Path.Combine(currentDir, Constants.MoveCopyCmdletName) + Constants.SingleQuote;
                command = $"{Constants.ImportCmdlet} {strPath}";
                ps.CreateCommand().Execute(command);
                Trace.TraceInformation($"{Constants.TraceStringFormat} {command}");

                Trace.TraceInformation("Import Exchange session completed");

                return ps;
            }
            while (false);
        }
    }
}
