using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Spa.Common.Converter;
using Ellavan.Spa.Common.UserAgent;
using Ellavan.Spa.Common.UserAgent.Cache;
using Ellavan.Spa.Common.UserAgent.Handler;
using Ellavan.Spa.Common.UserAgent.Interfaces;
using Ellavan.Spa.Common.UserAgent.Parser;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// 145: the user-agent processor as 170's ServiceHost builds it, fed pattern lines as 141's
    /// LoadUserAgentPatterns reads them (PatternToRegExConverter).
    /// </summary>
    public class P145SpaUserAgentTests
    {
        const string OneDriveAgent = "Microsoft SkyDriveSync 17.3.6943.0625 ship; Windows NT 10.0 (16299)";

        private static IUserAgentProcessor<string> Processor() =>
            new UserAgentProcessorFactory(new UserAgentApplicationParserFactory(new UserAgentsInMemoryCacheFactory(TimeSpan.FromDays(3.0)))).Create();

        private static List<UserAgentApplicationPattern> Patterns(params string[] lines) =>
            lines.Select(new PatternToRegExConverter().Convert).ToList();

        private static string[] Named(IUserAgentProcessor<string> processor, string agent)
        {
            var application = processor.Process(agent);
            return new[] { application.Name, application.Version };
        }

        [Fact]
        public void Process_NamesTheApplicationAndVersionOnceTheTenantPatternsAreSet()
        {
            var processor = Processor();
            Assert.Equal(new[] { OneDriveAgent, "" }, Named(processor, OneDriveAgent));

            processor.SetPatterns(Patterns("OneDrive;Microsoft SkyDriveSync {version} ship; Windows*"));

            Assert.Equal(new[] { "OneDrive", "17.3.6943.0625" }, Named(processor, OneDriveAgent));
            Assert.Equal(new[] { "Mozilla/5.0 (X11)", "" }, Named(processor, "Mozilla/5.0 (X11)"));
            Assert.Equal(new[] { "", "" }, Named(processor, ""));
        }

        [Fact]
        public void Process_FirstMatchingPatternWins_AndNewPatternsReplaceEarlierOnes()
        {
            var processor = Processor();
            processor.SetPatterns(Patterns("OneDrive;Microsoft SkyDriveSync {version} ship*", "Any sync client;Microsoft*"));
            Assert.Equal("OneDrive", processor.Process(OneDriveAgent).Name);

            processor.SetPatterns(Patterns("Any sync client;Microsoft*"));

            Assert.Equal(new[] { "Any sync client", "" }, Named(processor, OneDriveAgent));
        }
    }
}
