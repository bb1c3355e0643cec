/*
 * Holds the timing settings and the WrongWhoCollection list used for Teams matching, and keeps
 * them in TeamsMatchingSettings.xml through SettingsFileBackupStorage.
 * TeamsMatchingSettingsManager.Load returns the stored settings. If reading fails, it writes
 * defaults to the file and returns them instead. The default timings come from the field
 * initializers: 300 s, 600 s, 900 s and 1800 s, which are 5, 10, 15 and 30 minutes.
 */
using System.Collections.Generic;
using System.IO;
using Ellavan.Auditing.Services;

namespace Ellavan.O365.AzureActivityDataProvider.Teams
{
    public class TeamsMatchingSettings
    {
        private int _rawPocketLifeTimeSeconds = 300;
        private int _matchingIntervalSeconds = 600;
        private int _waitMatchTimeSeconds = 900;
        private int _pocketLifeTimeSeconds = 1800;
        /// <summary>
        /// The list starts empty rather than null, but the public setter can still replace it with
        /// null.
        /// </summary>
        private List<string> _wrongWhoCollection = new List<string>();

        public TeamsMatchingSettings() { }

        public int RawPocketLifeTimeSeconds { get => _rawPocketLifeTimeSeconds; set => _rawPocketLifeTimeSeconds = value; }

        public int MatchingIntervalSeconds { get => _matchingIntervalSeconds; set => _matchingIntervalSeconds = value; }

        public int WaitMatchTimeSeconds { get => _waitMatchTimeSeconds; set => _waitMatchTimeSeconds = value; }

        public int PocketLifeTimeSeconds { get => _pocketLifeTimeSeconds; set => _pocketLifeTimeSeconds = value; }

        public List<string> WrongWhoCollection { get => _wrongWhoCollection; set => _wrongWhoCollection = value; }
    }

    /// <summary>
    /// Mirrors the cookie manager: it has one file path, built from the constructor's directory,
    /// which every Load and Save call shares.
    /// </summary>
    public class TeamsMatchingSettingsManager
    {
        private readonly string _filePath;
        private readonly string _teamsMatchingSettingsFileName = "TeamsMatchingSettings.xml";
        private readonly SettingsFileBackupStorage<TeamsMatchingSettings> _matchingSettingsFileBackupStorage = new SettingsFileBackupStorage<TeamsMatchingSettings>();

        public TeamsMatchingSettingsManager(string directory)
        {
            _filePath = Path.Combine(directory, _teamsMatchingSettingsFileName);
        }

        public TeamsMatchingSettings Load()
        {
            TeamsMatchingSettings cookie;
            // If TryLoad fails, freshly built defaults are saved and returned, so a missing or
            // unreadable file is replaced on the first Load.
            if (!_matchingSettingsFileBackupStorage.TryLoad(_filePath, out cookie))
            {
                System.Diagnostics.Trace.TraceError("Failed to load Teams Matching Settings from {0}. Will reset to default settings", _filePath);
                cookie = CreateDefaultSettings();
                Save(cookie);
                System.Diagnostics.Trace.TraceError("Default: {0}", cookie);
            }
            return cookie;
        }

        public void Save(TeamsMatchingSettings cookie)
        {
            // Null settings are ignored, so the file on disk stays as it was.
            if (cookie == null)
            {
                return;
            }
            _matchingSettingsFileBackupStorage.Save(_filePath, cookie);
        }

        /// <summary>
        /// Static, so callers can get default settings without a manager or a file.
        /// </summary>
        public static TeamsMatchingSettings CreateDefaultSettings()
        {
            // The collection initializer adds one entry to the empty list that the field
            // initializer already created, so the list holds exactly one string. The timing
            // properties keep their field defaults.
            return new TeamsMatchingSettings
            {
                WrongWhoCollection =
                {
                    "Guest_microsoft.com"
                }
            };
        }
    }
}
