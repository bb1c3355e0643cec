// Part of ELMLib, missing from the tree and written from its callers (004 EventManager): the ELM
// settings kept in the product's configuration server (Ellavan.AuditCore) under \ELM, and the
// checks of the storage folders.
using System;
using System.IO;
using Ellavan.AuditCore;

namespace ELMLib.Configuration
{
    static class ElmNodes
    {
        public const string CommonConfiguration = @"\ELM\CommonConfiguration";
        public const string SqlReporting = @"\ELM\SQLReporting";
        public const string ManagedObjects = @"\ELM\ManagedObjects";

        public static string Read(string path, string attribute)
        {
            using (var node = ConfigServerFactory.GetInstance().RetrieveByPathIfExists(path))
                return node == null ? string.Empty : node.GetAttributeString(attribute, string.Empty);
        }
    }

    /// <summary>The common settings of ELM: the account its active storage is reached with.</summary>
    public class ConfigServerCommonConfiguration
    {
        public ConfigServerCommonConfiguration()
        {
            ActiveStorageAccount = ElmNodes.Read(ElmNodes.CommonConfiguration, "ActiveStorageAccount");
            ActiveStoragePassword = ElmNodes.Read(ElmNodes.CommonConfiguration, "ActiveStoragePassword");
        }

        public string ActiveStorageAccount { get; }
        public string ActiveStoragePassword { get; }
    }

    public class SQLReportingSettings
    {
        public bool Enabled { get; set; }
        public string SQLServer { get; set; } = string.Empty;
        public string DataBase { get; set; } = string.Empty;
        public bool IsIntegratedSecurityEnabled { get; set; }
        public string User { get; set; } = string.Empty;
        public string Password { get; set; } = string.Empty;
    }

    public class Credentials
    {
        public string Login { get; set; } = string.Empty;
        public string Password { get; set; } = string.Empty;
    }

    public static class ConfigurationHelper
    {
        /// <summary>The SQL Server settings of the reports; null when none are configured.</summary>
        public static SQLReportingSettings GetSqlReportingSettings()
        {
            using (var node = ConfigServerFactory.GetInstance().RetrieveByPathIfExists(ElmNodes.SqlReporting))
            {
                if (node == null) return null;
                return new SQLReportingSettings
                {
                    Enabled = node.GetAttributeBool("Enabled", false),
                    SQLServer = node.GetAttributeString("SQLServer", string.Empty),
                    DataBase = node.GetAttributeString("DataBase", string.Empty),
                    IsIntegratedSecurityEnabled = node.GetAttributeBool("IntegratedSecurity", true),
                    User = node.GetAttributeString("User", string.Empty),
                    Password = node.GetAttributeString("Password", string.Empty)
                };
            }
        }

        /// <summary>The account a managed object's computers are read with (its node under \ELM\ManagedObjects); empty when none.</summary>
        public static Credentials GetCredentialsFromLegacyRoot(Guid managedObjectId)
        {
            var path = ElmNodes.ManagedObjects + @"\" + managedObjectId.ToString("B");
            return new Credentials { Login = ElmNodes.Read(path, "Login"), Password = ElmNodes.Read(path, "Password") };
        }
    }

    /// <summary>Checks of the folders ELM works in.</summary>
    public static class ConfigurationManager
    {
        /// <summary>Whether the collect engine's root (the short-term storage) has been set up.</summary>
        public static bool IsSpaceAvailableByWatchDog() => Directory.Exists(ProductInfo.GetProductInfo().ShortTermPath);

        /// <summary>Throws DirectoryNotFoundException when the configuration storage does not exist.</summary>
        public static void CheckNaRoot()
        {
            var root = ProductInfo.GetProductInfo().ConfigurationStorage;
            if (!Directory.Exists(root))
                throw new DirectoryNotFoundException("The ELM configuration storage " + root + " does not exist.");
        }
    }
}
