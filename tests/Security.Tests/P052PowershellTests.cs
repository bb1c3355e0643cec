using System;
using System.Linq;
using System.Management.Automation;
using System.Threading;
using Ellavan.Common.ExchangeServer.AdministratorAuditLogging;
using Ellavan.Common.Powershell;
using Ellavan.Common.Powershell.Exchange;
using Xunit;

namespace Security.Tests
{
    public class P052PowershellTests
    {
        private sealed class Connection : IPowershellConnection
        {
            public bool Opened, Disposed;
            public PowershellConnectionState State => Opened ? PowershellConnectionState.Open : PowershellConnectionState.Closed;
            public string Server => "srv";
            public TimeSpan ConnectionTimeout => TimeSpan.Zero;
            public void Open() => Opened = true;
            public IPowershellCommand CreateCommand() => throw new NotSupportedException();
            public void Dispose() => Disposed = true;
        }

        [Fact]
        public void AdminAuditLogLoad_WithoutPowerShell_FailsWithTheRemoteError()
        {
            using (var manager = new AdminAuditLogConfigManager("exch01", "user", "pwd"))
            {
                var error = Assert.Throws<PowershellCommandException>(() => manager.Load());

                Assert.IsType<RemoteException>(error.InnerExceptions.Single());
                Assert.Null(manager.Settings);
            }
        }

        [Fact]
        public void ExchangeOnlineConnection_UsesTheNationalCloudEndpoint_AndStaysClosedWhenOpenFails()
        {
            var options = new ExchangeOnlineConnectionOptions { ExchangeOnlinePowerShellEndpoint = "https://outlook.office365.us" };
            var connection = ExchangeOnlinePowershellConnection.Create("user", "pwd", options, new ExchangeOnlineCommandOptions());

            Assert.Equal("outlook.office365.us", connection.Server);
            Assert.Throws<PowershellCommandException>(() => connection.Open());
            Assert.Equal(PowershellConnectionState.Closed, connection.State);
        }

        [Fact]
        public void ConnectionPool_RunsWorkOnAnOpenedConnection_AndDisposesItAtTheEnd()
        {
            var connection = new Connection();
            IPowershellConnection used = null;
            var done = new ManualResetEvent(false);
            var pool = PowershellConnectionPool.Create(() => connection, 1);

            pool.QueueUserWorkItem(c => { used = c; done.Set(); });
            Assert.True(done.WaitOne(TimeSpan.FromSeconds(30)));
            pool.Dispose();

            Assert.Same(connection, used);
            Assert.True(connection.Opened);
            Assert.True(connection.Disposed);
        }

        [Fact]
        public void ConnectionPool_KeepsItsWorker_WhenAWorkItemThrows()
        {
            var done = new ManualResetEvent(false);
            var pool = PowershellConnectionPool.Create(() => new Connection(), 1);

            pool.QueueUserWorkItem(c => throw new InvalidOperationException("work failed"));
            pool.QueueUserWorkItem(c => done.Set());

            Assert.True(done.WaitOne(TimeSpan.FromSeconds(30)));
            pool.Dispose();
        }
    }
}
