using System;
using System.Diagnostics;
using System.IO;
using System.Management.Automation;
using System.Reflection;
using Ellavan.Common.Powershell;
using Ellavan.Common.Powershell.AzureAD;
using Xunit;

namespace Security.Tests
{
    public class P036AzureGroupServiceTests
    {
        // The PowerShell stand-in cannot sign in (Open stops at Get-ExecutionPolicy), so the session a
        // signed-in caller hands over is marked open here, over the stand-in's PowerShell.
        private static AzureADConnection SignedInConnection(AzureADCommandOptions commandOptions)
        {
            var connection = (AzureADConnection)AzureADPowershellConnection.Create("admin@contoso.test", "pwd", new AzureADConnectionOptions { ConnectionRetryCount = 0 }, commandOptions);
            var inner = typeof(AzureADConnection).GetProperty("InternalConnection", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(connection);
            var proxy = Activator.CreateInstance(typeof(PowershellConnection).Assembly.GetType("Ellavan.Common.Powershell.PowershellProxy"), PowerShell.Create());
            typeof(PowershellConnection).GetField("_proxy", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(inner, proxy);
            typeof(PowershellConnection).GetField("_state", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(inner, PowershellConnectionState.Open);
            return connection;
        }

        [Fact]
        public void UserLookup_WithoutPowerShell_SendsGetAzureADUserForTheUpn_AndFailsWithTheCommandError()
        {
            var log = new StringWriter();
            var listener = new TextWriterTraceListener(log);
            Trace.Listeners.Add(listener);
            try
            {
                var service = new global::AzureGroupService(SignedInConnection(new AzureADCommandOptions { TraceCommands = true }));

                Assert.Throws<PowershellCommandException>(() => service.GetGroupByName("ann@contoso.test"));

                listener.Flush();
                Assert.Contains("Command: Get-AzureADUser" + Environment.NewLine + "IsScript: False" + Environment.NewLine + "Parameters:" + Environment.NewLine + "Name: UserPrincipalName" + Environment.NewLine + "Value: ann@contoso.test", log.ToString());
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }
        }

        [Fact]
        public void FindUniqueUser_WhenTheCommandFails_LeavesNoValueOut()
        {
            var query = new AzureUserQuery(SignedInConnection(new AzureADCommandOptions()));
            var value = "before";

            Assert.Throws<PowershellCommandException>(() => query.FindUniqueUser("Sales", "owner@contoso.test", out value));
            Assert.Null(value);
        }
    }
}
