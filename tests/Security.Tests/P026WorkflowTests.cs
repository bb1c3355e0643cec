using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common.Logging;
using Ellavan.ADA.Workflow;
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
