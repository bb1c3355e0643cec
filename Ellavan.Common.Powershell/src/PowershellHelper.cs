/*
 * Runs PowerShell commands through three kinds of host object and turns their output into a
 * PowershellResponse, throwing PowershellCommandException when the error stream holds records.
 * Each Invoke overload clears the command list in a finally block, and the PowerShell overloads
 * also clear the error and warning streams they read, so one instance can run command after
 * command. The TLS helpers use the proxy overload: each assigns a fresh PSCommand, adds one
 * script, invokes it and clears the commands.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security;

namespace Ellavan.Common.Powershell
{
internal static class PowershellHelper
{
 internal static PowershellResponse Invoke(PowerShell x)
 {
 string[] y = null;
 try
 {
 var response = x.Invoke();
 if (x.Streams.Error.Count > 0)
 {
 List<Exception> exceptions = x.Streams.Error.Select((ErrorRecord err) => err.Exception).ToList();
 // The error stream is emptied before throwing so a later Invoke on the same instance does not
 // report these records again.
 x.Streams.Error.Clear();
 throw new PowershellCommandException(exceptions);
 }

 y = x.Streams.Warning.Select((WarningRecord w) => w.Message).ToArray();
 x.Streams.Warning.Clear();
 return new PowershellResponse(response, y);
 }
 catch (Exception e)
 {
 throw new PowershellCommandException(new[] { e });
 }
 finally
 {
 x.Commands.Clear();
 }
 }

 internal static PowershellResponse Invoke(PowershellProxy x)
 {
 PowershellResponse powershellResponse;
 try
 {
 var response = x.Invoke();
 if (x.Streams.Error.Count > 0)
 {
 List<Exception> exceptions = x.Streams.Error.Select((ErrorRecord err) => err.Exception).ToList();
 x.Streams.Error.Clear();
 // Command texts are joined with no separator, so the commands Get-Item and Out-Null are logged as
 // Get-ItemOut-Null.
 Trace.TraceError("[Powershell Execution Error] {0}", new object[1] 
 { 
 x.Commands.Commands.Aggregate(String.Empty, (string req, Command command) => req + command.CommandText)
 });
 foreach(var ex in exceptions)
 {
 Trace.TraceError(ex.ToString());
 }
 throw new PowershellCommandException(exceptions);
 }
 
 // Warnings are copied into the response before the stream is cleared, so the response keeps them.
 powershellResponse = new PowershellResponse(response, x.Streams.Warning.Select((WarningRecord w) => w.Message).ToArray());
 x.Streams.Warning.Clear();
 }
 finally
 {
 x.Commands.Clear();
 }
 return powershellResponse;
 }

 internal static PowershellResponse Invoke(Pipeline x)
 {
 try
 {
 var response = x.Invoke();
 // Error is cast to the object reader so Count and ReadToEnd can be used, and ReadToEnd drains it.
 // Items that are not ErrorRecords are skipped, but the exception is still thrown whenever Count
 // was above zero.
 if (((PipelineReader<object>)x.Error).Count > 0)
 {
 List<Exception> exceptions = new List<Exception>();
 using (IEnumerator<object> enumerator = ((PipelineReader<object>)x.Error).ReadToEnd().GetEnumerator())
 {
 while (enumerator.MoveNext())
 {
 if (((PSObject)enumerator.Current).BaseObject is ErrorRecord errorRecord)
 {
 exceptions.Add(errorRecord.Exception);
 }
 }
 }

 Trace.TraceError("[Powershell Execution Error] {0}", x.Commands.Aggregate(String.Empty, (string req, Command command) => req + command.CommandText));
 foreach(var ex in exceptions)
 {
 Trace.TraceError(ex.ToString());
 }
 throw new PowershellCommandException(exceptions);
 }
 // Pipeline warnings are not collected, so Warnings is empty for this overload.
 return new PowershellResponse(response, new List<string>());
 }
 finally
 {
 x.Commands.Clear();
 }
 }

 internal static void SetExecutionPolicy(PowerShell x)
 {
 ExecutionPolicyManager.SetExecutionPolicy(x);
 }

 internal static Runspace CreateRunspace(string remoteComputer, string uri, string username, string password)
 {
 // remoteComputer must be an absolute URI string or the Uri constructor throws; uri is passed as
 // the shell URI. The runspace comes back unopened.
 Uri uri2 = new Uri(remoteComputer);

 WSManConnectionInfo connectionInfo = new WSManConnectionInfo(uri2, uri, CreateCredential(username, password))
 {
 AuthenticationMechanism = AuthenticationMechanism.Basic
 };
 return RunspaceFactory.CreateRunspace(connectionInfo);
 }

 internal static PSCredential CreateCredential(string username, string password)
 {
 SecureString secureString = new SecureString();
 // A null password throws NullReferenceException in the foreach; an empty one gives an empty
 // SecureString.
 foreach (char c in password)
 {
 secureString.AppendChar(c);
 }
 return new PSCredential(username, secureString);
 }

 internal static bool CheckTls12EnabledCommand(PowershellProxy powershell)
 {
 powershell.Commands = new PSCommand();
 powershell.Commands.AddScript("[bool](Get-ItemProperty -Path Registry::HKLM\\SOFTWARE\\Microsoft\\.NetFramework\\v4.0.30319 -ErrorAction SilentlyContinue | % {$_.SchUseStrongCrypto -eq 1 -and $_.SystemDefaultTlsVersions -eq 1})");
 PowershellResponse response = Invoke(powershell);
 powershell.Commands.Clear();
 // The script yields true only when both SchUseStrongCrypto and SystemDefaultTlsVersions are 1; a
 // first result that is not a bool reads as false.
 if (response.Result[0].BaseObject is bool value)
 {
 return value;
 }
 return false;
 }

 internal static void SetTls12Command(PowershellProxy powershell)
 {
 powershell.Commands = new PSCommand();
 // This script defines Set-Tls12 and then calls it, so running it sets the registry
 // values.
 powershell.Commands.AddScript("function Set-Tls12{$NetRegKey=\"HKLM:\\SOFTWARE\\Microsoft\\.NetFramework\\v4.0.30319\";New-ItemProperty -Path $NetRegKey -Name 'SchUseStrongCrypto' -Value '1' -PropertyType 'DWord' -Force | Out-Null;New-ItemProperty -Path $NetRegKey -Name 'SystemDefaultTlsVersions' -Value '1' -PropertyType 'DWord' -Force | Out-Null};Set-Tls12");
 Invoke(powershell);
 powershell.Commands.Clear();
 }
}

}
