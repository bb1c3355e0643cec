using System;
using System.IO;
using System.Linq;
using Ellavan.CommonAPI.Interfaces;

namespace Ellavan.CommonAPI.Common
{
    /// <summary>
    /// Reads and writes one settings file, named by the constructor, inside a folder given per
    /// call. A missing file is first created from the template text, so a read always has a file to
    /// load.
    /// </summary>
    public class XmlFileSettingsReader<TConfigurationType> where TConfigurationType : class
    {
        private readonly string _settingsFileName;
        private readonly string _settingsFileTemplate;
        private readonly ILogWriter _logWriter;

        /// <summary>
        /// The template is XML text, not a path: it is written to disk as is and also parsed
        /// directly by ReadTemplate.
        /// </summary>
        protected XmlFileSettingsReader(string settingsFileName, string settingsFileTemplate, ILogWriter logWriter)
        {
            _settingsFileName = settingsFileName;
            _settingsFileTemplate = settingsFileTemplate;
            _logWriter = logWriter;
        }

        protected ILogWriter LogWriter
        {
            get
            {
                return _logWriter;
            }
        }

        /// <summary>
        /// Base read options method. Read options from configuration file
        /// </summary>
        /// <param name="folderPath">Path to settings file</param>
        /// <returns>Configuration</returns>
        public bool TryRead(out TConfigurationType configuration, string folderPath)
        {
            try
            {
                configuration = Read(folderPath);
                return true;
            }
            catch (XmlFileConfigurationException)
            {
                configuration = null;
                return false;
            }
        }


        /// <summary>
        /// Base read options method. Read options from configuration file
        /// </summary>
        /// <param name="folderPath">Path to settings file</param>
        /// <returns>Configuration</returns>
        public TConfigurationType Read(string folderPath)
        {
            return PrivateRead(
                GetPathForConfigurationFile(folderPath));
        }

        /// <summary>
        /// Write options for account
        /// </summary>
        /// <param name="folderPath">Path to settings file</param>
        /// <param name="configuration">Write options</param>
        public void Write(string folderPath, TConfigurationType configuration)
        {
            // StreamWriter truncates an existing file, so a serialization failure can leave the
            // settings file partly written.
            using (var writer = new StreamWriter(GetPathForConfigurationFile(folderPath)))
            {
                XmlSerializeController<TConfigurationType>.Save(writer, configuration);
            }
        }

        /// <summary>
        /// Configuration file is exists
        /// </summary>
        /// <param name="folderPath">Path to settings file</param>
        public bool Exists(string folderPath)
        {
            var path = GetPathForConfigurationFile(folderPath);
            return FileExists(path);
        }

        /// <summary>
        /// Read default options from template file
        /// </summary>
        /// <returns></returns>
        public TConfigurationType ReadTemplate()
        {

            // Parses the template text in memory and does not touch any file or the OnEndDataLoad
            // hook.
            var options = XmlSerializeController<TConfigurationType>.Load(_settingsFileTemplate);

            return options;
        }

        /// <summary>
        /// Updates configuration's options after successfull load
        /// </summary>
        /// <param name="value">Configuration object</param>
        /// <remarks>Use this method to update your configuration with options from global settings, etc.</remarks>
        protected virtual void OnEndDataLoad(TConfigurationType value)
        {
        }

        private string GetPathForConfigurationFile(string folderPath)
        {
            return Path.Combine(folderPath, _settingsFileName);
        }

        /// <summary>
        /// The argument is the full file path, already combined with the settings file name.
        /// </summary>
        private TConfigurationType PrivateRead(string folderPath)
        {
            LogWriter.TraceInformation("Try read from path: {0}", folderPath);

            if (!FileExists(folderPath))
            {
                // The template text is written verbatim; if it is not valid XML for the type, the
                // load that follows fails.
                WriteDefaultOptions(folderPath);
            }

            return LoadFromFile(folderPath);
        }

        private TConfigurationType LoadFromFile(string folderPath)
        {
            try
            {
                TConfigurationType result = null;
                using (var stream = new FileStream(folderPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // An empty file yields null instead of a deserialization error, so Read can
                    // return null.
                    result = stream.Length > 0 
                        ? XmlSerializeController<TConfigurationType>.Load(stream) : null;

                    // Runs inside the try block, so an exception from an override is also wrapped
                    // as a load failure.
                    OnEndDataLoad(result);

                    return result;
                }
            }
            catch (Exception exception)
            {
                // Any failure, including open or access errors, is reported as a configuration
                // exception with the path in the message.
                throw new XmlFileConfigurationException(
                    string.Format(Messages.FailedToLoadConfigurationException(), folderPath), exception);
            }
        }

        private void WriteDefaultOptions(string folderPath)
        {
            File.WriteAllText(folderPath, _settingsFileTemplate);
        }

        private static bool FileExists(string path)
        {
            return File.Exists(path);
        }
    }
}
