/*
 * Prepares a PowerShell connection for mailbox auditing by running two steps on one command
 * object. First, a script launches a hidden PowerShell process that runs Import-CmdLets.ps1 from
 * the Scripts\MailboxAudit folder next to the executable. Second,
 * Install-ManagementShellExecutable runs with a ManagementShell path parameter.
 */
using System;
using System.Diagnostics;
using System.IO;
using Ellavan.Common.Powershell;
using Ellavan.Common.Powershell.Exchange;

namespace Ellavan.O365.ExchangeAuditServices.MailboxAudit
{
    public class MailboxLogConnectionCreator
    {
        public static void ConnectionCreationAdditionalAction(IPowershellConnection connection)
        {
            string scriptsPath;
            using (var command = connection.CreateCommand())
            {
                var path = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);

                scriptsPath = Path.Combine(path, @"Scripts\MailboxAudit");
                // Doubling single quotes keeps a path that contains an apostrophe valid inside the
                // single-quoted PowerShell string.
                var quotedScriptsPath = scriptsPath.Replace("'", "''");
                command.CommandText = $"Invoke-Process -FilePath $PSHOME\\Powershell.exe -Arguments \"-WindowStyle Hidden -NonInteractive -ExecutionPolicy Bypass -Command & '{quotedScriptsPath}\\Import-CmdLets.ps1'\" -Wait";
                command.IsScript = true;
                command.Execute();

                command.CommandText = "Install-ManagementShellExecutable";
                // IsScript is reset because the same command object just ran a script.
                command.IsScript = false;
                command.Parameters.Add(new PowershellCommandParameter("AllowSelfSigned", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"ManagementShell")));
                command.Execute();
            }
        }
    }
}
