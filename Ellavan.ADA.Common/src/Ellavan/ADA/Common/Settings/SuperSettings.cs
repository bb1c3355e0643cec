/*
 * Keeps process-wide settings in one instance reached through the Singleton base: the collection
 * settings for a domain, and the shared collection data.
 */
using Ellavan.Common.ActiveDirectory;

namespace Ellavan.ADA.Common.Settings
{
    public class SuperSettings : Singleton<SuperSettings>
    {
        private DataCollectionSettings dataCollectionSettings;
        private SharedDataCollectionSettings sharedSettings = new SharedDataCollectionSettings();

        private SuperSettings()
        {
        }

        /// <summary>Name prefix of the per-domain lock that one AD snapshot collection holds (026).</summary>
        public const string IDActiveDirectorySnapshotCollector = "Ellavan.ADA.ActiveDirectorySnapshotCollector.";

        /// <summary>
        /// Each call replaces the collection settings with a new object for the given domain and
        /// type. Before the first call or assignment, DataCollectionSettings is null.
        /// </summary>
        public void Initialize(string domainName, DataCollectionType dataCollectionType)
        {
            dataCollectionSettings = new DataCollectionSettings(domainName, dataCollectionType);
        }

        public DataCollectionSettings DataCollectionSettings
        {
            get { return dataCollectionSettings; }
            set { dataCollectionSettings = value; }
        }

        /// <summary>
        /// Starts as an empty SharedDataCollectionSettings; the setter replaces it whole.
        /// </summary>
        public SharedDataCollectionSettings SharedData
        {
            get { return sharedSettings; }
            set { sharedSettings = value; }
        }


    }
}
