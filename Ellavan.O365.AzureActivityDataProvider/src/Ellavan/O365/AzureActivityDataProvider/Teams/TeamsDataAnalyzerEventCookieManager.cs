/*
 * Keeps a Teams event cookie in an XML file, TeamsDataAnalyzerEventCookie.xml, inside the
 * directory given to the constructor, and reads and writes it through SettingsFileBackupStorage.
 * Load returns the stored cookie. If the file cannot be read, Load builds a default cookie, writes
 * it back, and returns it.
 */
using System;
using System.IO;
using Ellavan.Auditing.Services;

namespace Ellavan.O365.AzureActivityDataProvider.Teams
{
    public class TeamsDataAnalyzerEventCookieManager
    {
        private readonly string _filePath;
        private readonly string _teamsDataAnalyzerEventCookieFileName = "TeamsDataAnalyzerEventCookie.xml";
        private readonly SettingsFileBackupStorage<TeamsDataAnalyzerEventCookie> _cookieSettingsFileBackupStorage = new SettingsFileBackupStorage<TeamsDataAnalyzerEventCookie>();

        public TeamsDataAnalyzerEventCookieManager(string directory)
        {
            _filePath = Path.Combine(directory, _teamsDataAnalyzerEventCookieFileName);
        }

        public TeamsDataAnalyzerEventCookie Load()
        {
            TeamsDataAnalyzerEventCookie cookie;
            // When TryLoad fails, the default replaces whatever it produced, so Load never returns
            // a value from a failed read.
            if (!_cookieSettingsFileBackupStorage.TryLoad(_filePath, out cookie))
            {
                System.Diagnostics.Trace.TraceError("Failed to load Teams Data Analyzer Cookie from {0}. Will reset to default cookie", _filePath);
                cookie = CreateDefaultCookie();
                // The default is saved before it is returned, so the next Load finds a valid file
                // instead of falling back again.
                Save(cookie);
                System.Diagnostics.Trace.TraceError("Default: {0}", cookie);
            }
            return cookie;
        }

        public void Save(TeamsDataAnalyzerEventCookie cookie)
        {
            // A null cookie is silently ignored, which leaves the existing file untouched.
            if (cookie == null)
            {
                return;
            }
            _cookieSettingsFileBackupStorage.Save(_filePath, cookie);
        }

        private TeamsDataAnalyzerEventCookie CreateDefaultCookie()
        {
            // Both timestamps start at DateTime.MinValue, the earliest representable time.
            return new TeamsDataAnalyzerEventCookie
            {
                AuditGeneralLastEventTimeWritten = DateTime.MinValue,
                MsGraphLastEventTimeWritten = DateTime.MinValue
            };
        }
    }
}
