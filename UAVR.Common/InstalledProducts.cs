// Part of UAVR.Common, missing from the tree and written from its callers (175 installation
// tasks): finding the agent among the products installed on a computer (its remote registry).
using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace UAVR.Common.InstalledProductsSearcher
{
    public class ProductInfo
    {
        public string DisplayName { get; set; }
        public Version Version { get; set; }
        /// <summary>The installer's product code (what msiexec /uninstall takes).</summary>
        public string ProductCode { get; set; }
    }

    /// <summary>The installed products of a computer could not be read.</summary>
    public class ProductSearchException : Exception
    {
        public ProductSearchException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public class SearchError
    {
        public string Message { get; set; }
        public Exception Exception { get; set; }
        public bool HasException => Exception != null;
    }

    public interface IInstalledProductSearcher
    {
        /// <summary>The installed product of that display name, null when there is none.</summary>
        ProductInfo Find(string displayName);

        bool HasError { get; }

        IEnumerable<SearchError> Errors { get; }
    }

    public interface IInstalledProductSearcherFactory
    {
        IInstalledProductSearcher MakeSearcher(string computerName);
    }

    public class InstalledProductSearcherFactory : IInstalledProductSearcherFactory
    {
        public IInstalledProductSearcher MakeSearcher(string computerName) => new RegistryProductSearcher(computerName);
    }

    /// <summary>Reads the Uninstall keys of the computer's registry (64- and 32-bit views).</summary>
    class RegistryProductSearcher : IInstalledProductSearcher
    {
        static readonly string[] UninstallKeys =
        {
            @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall",
            @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall"
        };

        readonly string computerName;
        readonly List<SearchError> errors = new List<SearchError>();

        public RegistryProductSearcher(string computerName)
        {
            this.computerName = computerName;
        }

        public bool HasError => errors.Count > 0;

        public IEnumerable<SearchError> Errors => errors;

        public ProductInfo Find(string displayName)
        {
            try
            {
                using (var baseKey = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, computerName))
                    foreach (var keyName in UninstallKeys)
                        using (var uninstall = baseKey.OpenSubKey(keyName))
                        {
                            if (uninstall == null)
                                continue;
                            foreach (var productCode in uninstall.GetSubKeyNames())
                                using (var product = uninstall.OpenSubKey(productCode))
                                {
                                    if (!string.Equals(product?.GetValue("DisplayName") as string, displayName, StringComparison.OrdinalIgnoreCase))
                                        continue;
                                    Version.TryParse(product.GetValue("DisplayVersion") as string, out var version);
                                    return new ProductInfo { DisplayName = displayName, Version = version, ProductCode = productCode };
                                }
                        }
                return null;
            }
            catch (Exception e)
            {
                errors.Add(new SearchError { Message = $"Unable to read the installed products of '{computerName}'", Exception = e });
                throw new ProductSearchException($"Unable to read the installed products of '{computerName}'", e);
            }
        }
    }
}
