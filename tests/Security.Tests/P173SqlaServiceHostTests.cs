extern alias p154;
extern alias p173;

using System;
using System.Collections.Generic;
using System.Reflection;
using Ellavan.Common.Sit.Tracer;
using Xunit;
using Forcer = p154::Ellavan.SQLA.Sit.Manager.Forcer;

namespace Security.Tests
{
    // 154 and 173 are referenced under aliases: their global-namespace types would clash with other
    // parts' in the tests.
    public class P173SqlaServiceHostTests
    {
        // The service's start work (InitComponents, which OnStart's thread runs after setting up the
        // logger): settings, event listener and its start event, then the state-in-time host built by
        // the SQL Server manager factory. The factory's base (060) reads hidden resources that are not
        // in the tree, so here the start stops there and the status publisher and the data
        // classification WCF host stay unstarted.
        [Fact]
        public void Start_RunsIntoTheStateInTimeManagerFactory()
        {
            var service = new p173::SitWindowsService();
            Assert.Equal("LorveraSQLAgWindowsService", service.ServiceName);

            var init = typeof(p173::SitWindowsService).GetMethod("InitComponents", BindingFlags.Instance | BindingFlags.NonPublic);
            var thrown = Assert.Throws<TargetInvocationException>(() => init.Invoke(service, null));

            var typeInitialization = Assert.IsType<TypeInitializationException>(thrown.InnerException);
            Assert.Equal("Ellavan.Common.Sit.Manager.BaseSitManagerServiceFactory", typeInitialization.TypeName);
        }

        // Forcer mode: the marker selects it; keys after the marker go to the running service's force
        // file. A key with a bad container id is dropped, and with nothing left no request is made; a
        // good key goes to the force consumer, whose factory (060) fails here as above.
        [Fact]
        public void Forcer_HandsOnlyParsedKeysToTheService()
        {
            Assert.True(new p173::CommandLineArgs(new[] { Forcer.CommandLineMark }).IsCommandLineMode());
            Assert.False(new p173::CommandLineArgs(new[] { "-debug" }).IsCommandLineMode());

            var tracer = new RecordingTracer();
            Forcer.ForceOperationsCommandLine(new[] { Forcer.CommandLineMark, "325066431", "not-a-guid", "Synchronize" }, tracer);
            Assert.Single(tracer.Warnings);

            Assert.Throws<TypeInitializationException>(() =>
                Forcer.ForceOperationsCommandLine(new[] { Forcer.CommandLineMark, "325066317", "Synchronize" }, tracer));
        }

        private sealed class RecordingTracer : ITracer
        {
            public readonly List<string> Warnings = new List<string>();

            public void Debug(string message) { }

            public void Error(string message) { }

            public void Info(string message) { }

            public void Warning(string message) => Warnings.Add(message);
        }
    }
}
