using System.Linq;
using Ellavan.ADA.Common.Logging;
using Ellavan.ADA.Workflow;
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
    }
}
