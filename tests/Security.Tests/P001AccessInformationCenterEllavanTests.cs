using System.IO;
using AccessInformationCenter.Ellavan;
using Xunit;

namespace Security.Tests
{
    [Collection("AicConfig")]
    public class P001AccessInformationCenterEllavanTests
    {
        private static readonly string ConfigPath = Path.Combine(
            Path.GetDirectoryName(new System.Uri(typeof(EllavanIntegration).Assembly.CodeBase).LocalPath), "AccessInformationCenter.config");

        private static T WithConfig<T>(string dataSource, System.Func<IEllavanIntegration, T> call)
        {
            string original = File.ReadAllText(ConfigPath);
            try
            {
                File.WriteAllText(ConfigPath,
                    "<configuration><connectionStrings><add name=\"AccessInformationCenter\" connectionString=\"Data Source=" + dataSource +
                    ";Initial Catalog=AicDb;Integrated Security=True\" /></connectionStrings>" +
                    "<appSettings><add key=\"InstallVersion\" value=\"11.2.3\" /></appSettings></configuration>");
                return call(new EllavanIntegration());
            }
            finally
            {
                File.WriteAllText(ConfigPath, original);
            }
        }

        [Fact]
        public void GetDatabaseConnection_SplitsDataSourceOfConfiguredConnectionString()
        {
            var settings = WithConfig(@"tcp:dbhost\AIC,1500", i => i.GetDatabaseConnection());
            Assert.Equal("dbhost", settings.HostName);
            Assert.Equal("AIC", settings.InstanceName);
            Assert.Equal(1500, settings.Port);
            Assert.Equal("AicDb", settings.DatabaseName);
        }

        [Fact]
        public void GetDatabaseConnection_UnparsableDataSourceGivesNullInsteadOfThrowing()
        {
            Assert.Null(WithConfig("dbhost,notaport", i => i.GetDatabaseConnection()));
        }

        [Fact]
        public void GetVersion_ReadsInstallVersionFromConfiguration()
        {
            Assert.Equal("11.2.3", WithConfig("dbhost", i => i.GetVersion()));
        }
    }
}
