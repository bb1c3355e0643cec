/*
 * Maps a configuration type to one XML file inside a folder the caller supplies, with the file
 * name and default XML content coming from a subclass. Read combines the folder with the file
 * name, creates the file from the template if it is missing, then deserializes it through
 * XmlSerializeController. Write serializes an object back to that same path. Read failures reach
 * callers as an XmlFileConfigurationException that carries the full path.
 */
using System;
using System.IO;
using System.Diagnostics;

namespace Ellavan.Common.NationalClouds
{
    public class XmlFileSettingsReader<TConfigurationType> where TConfigurationType : class
    {
        private readonly string _settingsFileName;
        /// <summary>
        /// XML text, not a path: it is written verbatim as a new file's content and is also parsed
        /// directly by ReadTemplate.
        /// </summary>
        private readonly string _settingsFileTemplate;

        protected XmlFileSettingsReader(string settingsFileName, string settingsFileTemplate)
        {
            _settingsFileName = settingsFileName;
            _settingsFileTemplate = settingsFileTemplate;
        }

        /// <summary>
        /// Returns true whenever Read completes; an exception thrown by Read reaches the caller
        /// instead of a false result.
        /// </summary>
        public bool TryRead(out TConfigurationType configuration, string folderPath)
        {
            configuration = Read(folderPath);
            return true;
        }

        public TConfigurationType Read(string folderPath)
        {
            return ReadFromFile(GetFullFilePath(folderPath));
        }

        public void Write(string folderPath, TConfigurationType configuration)
        {
            // A StreamWriter opened on a path truncates any existing file, so the previous
            // contents are replaced rather than appended to.
            using (var writer = new StreamWriter(GetFullFilePath(folderPath)))
            {
                XmlSerializeController<TConfigurationType>.Save(writer, configuration);
            }
        }

        public bool Exists(string folderPath)
        {
            return IsSettingsFileExists(GetFullFilePath(folderPath));
        }

        public TConfigurationType ReadTemplate()
        {
            return XmlSerializeController<TConfigurationType>.Load(_settingsFileTemplate);
        }

        private string GetFullFilePath(string path)
        {
            return Path.Combine(path, _settingsFileName);
        }

        private TConfigurationType ReadFromFile(string fullFilePath)
        {
            Trace.TraceInformation("Trace.TraceInformation. Read {0}", fullFilePath);
            // A missing file is first created from the template, so a first Read on an empty
            // folder returns the template's values.
            if (!IsSettingsFileExists(fullFilePath))
                CreateSettingsFile(fullFilePath);

            return ReadSettingsFile(fullFilePath);
        }

        private static TConfigurationType ReadSettingsFile(string fullFilePath)
        {
            try
            {
                using (var fileSettingsReader = new FileStream(fullFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // A zero-length file yields null rather than a parse error.
                    var result = fileSettingsReader.Length == 0 ? null : XmlSerializeController<TConfigurationType>.Load(fileSettingsReader);
                    return result;
                }
            }
            catch (Exception ex)
            {
                throw new XmlFileConfigurationException(string.Format(Messages.GetFileErrorFormat(), fullFilePath), ex);
            }
        }

        private void CreateSettingsFile(string fullFilePath)
        {
            File.WriteAllText(fullFilePath, _settingsFileTemplate);
        }

        private static bool IsSettingsFileExists(string fullFilePath)
        {
            return File.Exists(fullFilePath);
        }
    }
}
