using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common.Logging;
using Ellavan.ADA.Workflow;
using Ellavan.ADA.Workflow.Upgrade;
using Ellavan.ADA.Workflow.Common;
using Ellavan.Auditing.Services.EllavanLogging;
using Xunit;

namespace Security.Tests
{
    /// <summary>026 Ellavan.ADA.Workflow: the change handlers a collection's conveyor is made of.</summary>
    public class P026WorkflowTests
    {
        // A handler that throws (here the status handler, given no logger to read) is logged, not passed on.
        [Fact]
        public void SafeCompositeChangeHandler_HandlerFailing_IsLogged()
        {
            var logger = new MemoryLogger();
            var failing = new StatusChangeHandler("status.bin", "corp.local", ChangeProviderType.ActiveDirectory, null);

            new SafeCompositeChangeHandler(new IChangeHandler[] { failing }, ChangeProviderType.ActiveDirectory, logger, "corp.local").Process(null);

            Assert.EndsWith("for StatusChangeHandler operation", logger.GetRecords().Single().Message);
        }

        // An upgrade left in progress is run again only within the timeout the manager is given.
        [Fact]
        public void UpgradeManager_InProgressUpgrade_RequiredOnlyWithinTheTimeout()
        {
            string dir = Path.Combine(Path.GetTempPath(), "P026-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var started = new DateTime(2026, 12, 1, 10, 0, 0, DateTimeKind.Utc);
            try
            {
                new UpgradeManager(dir, 2.0, started, TimeSpan.FromHours(1)).Save(false);

                Assert.True(new UpgradeManager(dir, 2.0, started.AddMinutes(30), TimeSpan.FromHours(1)).UpgradeRequired());
                Assert.False(new UpgradeManager(dir, 2.0, started.AddHours(2), TimeSpan.FromHours(1)).UpgradeRequired());
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        sealed class CountingHandler : IChangeHandler
        {
            public int Calls;
            public void Process(IEnumerable<IChange> changes) { Calls++; }
        }

        // The configured account is logged on before the inner handler runs: one that cannot log on
        // (no such domain here) fails the run instead of it running under the worker account.
        [Fact]
        public void ImpersonatedHandler_AccountCannotLogOn_InnerHandlerDoesNotRun()
        {
            var inner = new CountingHandler();
            var password = new SecureString();
            password.AppendChar('x');

            Assert.ThrowsAny<Exception>(() => new ImpersonatedHandler(inner, @"NOSUCHDOMAIN\reporter", password, "Impersonation: {0}").Process(new IChange[0]));
            Assert.Equal(0, inner.Calls);
        }
    }
}
