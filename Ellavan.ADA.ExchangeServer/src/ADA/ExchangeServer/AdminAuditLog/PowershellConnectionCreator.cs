/*
 * Builds and opens Exchange Online PowerShell connections from a user name and password, a list of
 * commands to import, an idle timeout, a command retry count and an endpoint. Each method fills a
 * connection options object and a command options object and passes both to
 * ExchangeOnlinePowershellConnection.Create. It then calls Open before returning, so the caller
 * always receives a connection that is already open. CreateSession also attaches the caller's
 * execution callback and HandleConnectionOpened, which loads a PowerShell module and a localized
 * strings file onto the connection. CreateLightSession attaches neither and sets
 * ConnectionRetryCount to 0.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Ellavan.Common.Powershell;
using Ellavan.Common.Powershell.Exchange;
using Ellavan.Common.Services;

namespace Ellavan.ADA.ExchangeServer.AdminAuditLog
{
    public static class PowershellConnectionCreator
    {
        public static IPowershellConnection CreateSession(string userName, string password, IEnumerable<string> commandsToImport, Action<ExchangeOnlineCommandExecutionEventArgs> commandExecutionCallback, int idleTimeout, int commandExecutionRetryCount, string exchangeOnlinePowerShellEndpoint)
        {
            ExchangeOnlineConnectionOptions connectionOptions;
            Trace.TraceInformation("Creating Exchange Online connection for User [{0}]", new object[] { userName });
            {
                connectionOptions = new ExchangeOnlineConnectionOptions();
                connectionOptions.CommandsToImport.AddRange(commandsToImport);
                // HandleConnectionOpened is passed the opened connection and runs two commands on
                // it, so sessions made here get the module's functions and strings on top of
                // commandsToImport.
                connectionOptions.ConnectionOpened = HandleConnectionOpened;
                connectionOptions.IdleTimeoutMs = idleTimeout;
                connectionOptions.ExchangeOnlinePowerShellEndpoint = exchangeOnlinePowerShellEndpoint;
            }
            var executionOptions = new ExchangeOnlineCommandOptions();
            {
                executionOptions.ExecutionCallback = commandExecutionCallback;
                // Commands are traced only when the trace level is above Info; at Info or lower
                // the options leave tracing off.
                executionOptions.TraceCommands = TraceHelper.TraceLevel > RichTraceLevel.Info;
                executionOptions.ExecutionRetryCount = commandExecutionRetryCount;
            }
            IPowershellConnection connection = ExchangeOnlinePowershellConnection.Create(userName, password, connectionOptions, executionOptions);
            connection.Open();
            return connection;
        }

        /// <summary>
        /// Differs from CreateSession in three ways: it sets no execution callback, no module or
        /// strings are imported when the connection opens, and ConnectionRetryCount is 0. The
        /// session therefore offers only the commands in commandsToImport.
        /// </summary>
        public static IPowershellConnection CreateLightSession(string userName, string password, IEnumerable<string> commandsToImport, int idleTimeout, int commandExecutionRetryCount, string exchangeOnlinePowerShellEndpoint)
        {
            ExchangeOnlineConnectionOptions connectionOptions;
            Trace.TraceInformation("Creating Exchange Online connection for User [{0}]", new object[] { userName });
            {
                connectionOptions = new ExchangeOnlineConnectionOptions();
                connectionOptions.CommandsToImport.AddRange(commandsToImport);
                connectionOptions.ConnectionRetryCount = 0;
                connectionOptions.IdleTimeoutMs = idleTimeout;
                connectionOptions.ExchangeOnlinePowerShellEndpoint = exchangeOnlinePowerShellEndpoint;
            }
            var executionOptions = new ExchangeOnlineCommandOptions();
            {
                executionOptions.TraceCommands = TraceHelper.TraceLevel > RichTraceLevel.Info;
                executionOptions.ExecutionRetryCount = commandExecutionRetryCount;
            }
            IPowershellConnection connection = ExchangeOnlinePowershellConnection.Create(userName, password, connectionOptions, executionOptions);
            connection.Open();
            return connection;
        }

        private static void HandleConnectionOpened(IPowershellConnection powershellConnection)
        {
            // One command object is reused for both steps, so each step sets CommandText and
            // IsScript again; the using block disposes it after the second Execute.
            using (IPowershellCommand powershellCommand = powershellConnection.CreateCommand())
            {
                // The script joins the value returned by Path() on the executing assembly with the
                // module file name. It runs with IsScript set to true because it is a script
                // expression, not a single command name.
                powershellCommand.CommandText = "Import-Module (Join-Path -Path \"" + System.Reflection.Assembly.GetExecutingAssembly().Path() + "\" -ChildPath \"Ellavan.ADA.ExchangeServer.ActiveModule.psm1\")";
                powershellCommand.IsScript = true;
                powershellCommand.Execute();

                powershellCommand.CommandText = "Import-LocalizedData";
                // IsScript is switched back to false so that Import-LocalizedData runs as a named
                // command, with FileName bound from Parameters.
                powershellCommand.IsScript = false;
                // The strings file is found from the application base directory and the fixed
                // en-US folder, not from the assembly path used for the module above.
                powershellCommand.Parameters.Add(new PowershellCommandParameter("FileName", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "en-US\\ExchangeOnlineStrings.psd1")));
                powershellCommand.Execute();
            }
        }
    }
}
