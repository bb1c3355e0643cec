using System;
using System.Reflection;
using Ellavan.O365.Spa.Core.Teams;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// 170: the SharePoint Online collector host's start (HostLauncher.Main parses its arguments with
    /// StartupOptions.Parse and picks the run mode from them).
    /// </summary>
    public class P170SpaAppTests
    {
        private static readonly Type Options = typeof(SslConfigElement).Assembly.GetType("StartupOptions", true);

        private static object Parse(params string[] args)
        {
            try
            {
                return Options.GetMethod("Parse", BindingFlags.Public | BindingFlags.Static).Invoke(null, new object[] { args });
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        private static bool Call(object options, string name) => (bool)Options.GetMethod(name).Invoke(options, null);

        [Fact]
        public void Start_PicksModeFromSecondArgument_AndRejectsUnknownOne()
        {
            var plain = Parse("site1");
            Assert.Equal("site1", Options.GetMethod("GetConfigPath").Invoke(plain, null));
            Assert.False(Call(plain, "IsInteractive") || Call(plain, "IsCollectOnly"));

            var collect = Parse("site1", TeamsHelper.Command);
            Assert.True(Call(collect, "IsCollectOnly") && !Call(collect, "ShouldWaitForCompletion"));
            Assert.True(Call(Parse("site1", TeamsHelper.CommandWithHandle), "ShouldWaitForCompletion"));
            Assert.True(Call(Parse("site1", TeamsHelper.ConfigToolModeParameter), "IsInteractive"));

            Assert.Throws<ArgumentException>(() => Parse("site1", "bogus"));
            Assert.Throws<ArgumentException>(() => Parse());
        }

        [Fact]
        public void HostConfigurationFile_IsNamedFromTheProductInfo()
        {
            // HostLauncher.CreateHostConfigurationManager's first step: its product info's audit-system id is a hidden GUID.
            string file = Ellavan.Spa.Common.Core.ProductConfigurationHelper.GetHostConfigurationFileName(Ellavan.O365.Spa.Core.ProductInfo.Get());
            Assert.EndsWith(System.IO.Path.Combine("Configuration", "HostConfiguration.json"), file);
        }
    }
}
