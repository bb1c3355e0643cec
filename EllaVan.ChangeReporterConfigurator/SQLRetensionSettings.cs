// Part of EllaVan.ChangeReporterConfigurator, missing from the tree and written from its caller, the
// ELM change-reporter provider (089): how long a provider's data is kept in the reporting database.
namespace EllaVan.ChangeReporterConfigurator
{
    public class SQLRetensionSettings
    {
        /// <summary>storePath: the provider's data under the store (provider name, then managed object); port: the SQL Server's.</summary>
        public SQLRetensionSettings(string storePath, string port)
        {
            StorePath = storePath;
            Port = port;
        }

        public string StorePath { get; }
        public string Port { get; }
        public bool DefaultRetentionEnabled { get; set; }
        /// <summary>Days the data is kept when retention is on.</summary>
        public int DefaultStoreDays { get; set; }
    }
}
