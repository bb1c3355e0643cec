/*
 * Holds, in one shared instance, the registry key objects for a managed object and for the change
 * reporter. The managed-object keys must be created by InitializeMORegistryNode before anything
 * reads them. The change reporter keys are created on first read.
 */
using System;



namespace Ellavan.ADA.Common.Registry
{
    /// <summary>
    /// Provides access to ADCR related registry node.
    /// </summary>
    public class RegistryKeysManager : Singleton<RegistryKeysManager>
    {
        // Singleton<T> creates its one instance through a non-public parameterless constructor.
        private RegistryKeysManager() { }

        private ADChangeReporterKeys administratorChangeReporter;
        /// <summary>
        /// Throws until InitializeMORegistryNode has run; after that it returns the keys for the
        /// most recent domain name passed in.
        /// </summary>
        public ManagementObjectKeys ManagementObjectKeys
        {
            get
            {
                if (managementObjectConfigurationKey == null)
                    throw new Exception("Registry configuration not initialized. Call MO initialization first.");
                else return managementObjectConfigurationKey;
            }  
        }

        private ManagementObjectKeys managementObjectConfigurationKey;

        #region Initialize

        /// <summary>
        /// Each call replaces the previous keys, so later reads of ManagementObjectKeys see only
        /// the newest domain.
        /// </summary>
        public void InitializeMORegistryNode(string domainName)
        {
            managementObjectConfigurationKey = new ManagementObjectKeys(domainName);
        }

        #endregion
        
        #region Accessors

        public ADChangeReporterKeys ADChangeReporterKeys
        {
            get
            {
                // Created on first read and reused afterwards; nothing in this class resets it.
                if (administratorChangeReporter == null)
                    administratorChangeReporter = new ADChangeReporterKeys();
                return administratorChangeReporter;
            }
        }

        #endregion
    }
}
