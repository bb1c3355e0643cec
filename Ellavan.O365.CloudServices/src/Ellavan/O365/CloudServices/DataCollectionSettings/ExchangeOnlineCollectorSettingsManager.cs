using System.IO;
using Ellavan.Auditing.Services;

namespace Ellavan.O365.CloudServices.DataCollectionSettings
{
    /// <summary>
    /// Missing from the tree; written from its callers (102's workflow managers, 111, 114). The
    /// settings of a tenant are kept in "&lt;directory&gt;\&lt;tenant&gt;\ExchangeOnlineCollectorSettings.xml".
    /// When the file is missing or can't be read, TryLoad returns false and hands out the
    /// defaults, since some callers read the settings without checking the result.
    /// </summary>
    public class ExchangeOnlineCollectorSettingsManager
    {
        public const string FileName = "ExchangeOnlineCollectorSettings.xml";

        private readonly string _filePath;
        private readonly ISettingsStorage<ExchangeOnlineCollectorSettings> _storage = new SettingsFileStorage<ExchangeOnlineCollectorSettings>(FileShare.ReadWrite);

        public ExchangeOnlineCollectorSettingsManager(string directory, string tenantName)
        {
            _filePath = Path.Combine(directory, tenantName ?? string.Empty, FileName);
        }

        public bool TryLoad(out ExchangeOnlineCollectorSettings settings)
        {
            if (_storage.TryLoad(_filePath, out settings) && settings != null)
                return true;

            settings = new ExchangeOnlineCollectorSettings();
            return false;
        }

        /// <summary>Added for 113 (ExchangeOnlineCollectorsSettingsProvider): writes the tenant's settings.</summary>
        public void Save(ExchangeOnlineCollectorSettings settings)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_filePath));
            _storage.Save(_filePath, settings);
        }
    }
}
