using System.Collections.Generic;

using System.IO;

using System.Xml.Serialization;

using Ellavan.Common.Services.IO;

namespace Ellavan.Common.ComponentStatus
{
    /// <summary>
    /// Loads and saves StatusConfiguration as XML at one file path fixed at construction.
    /// </summary>
    public class StatusConfigurationStorage
    {
        /// <summary>
        /// Initializes a new instance of <see cref="StatusConfigurationStorage"/> to the default path
        /// </summary>
        public StatusConfigurationStorage()
        {
            _storageFilePath = getConfigurationFilePath();
        }

        public StatusConfigurationStorage(string path)
        {
            _storageFilePath = path;
        }

        /// <summary>
        /// A missing file is not an error: a warning is traced and an empty configuration with no
        /// subsystems is returned.
        /// </summary>
        public StatusConfiguration Load()
        {
            StatusConfiguration configuration;

            if (File.Exists(_storageFilePath))
            {
                var serializer = new XmlObjectSerializer<StatusConfiguration>();
                using (var stream = File.OpenRead(_storageFilePath))
                {
                    configuration = serializer.Deserialize(stream);
                }
            }
            else
            {
                System.Diagnostics.Trace.TraceWarning(
                    "Expecting status configuration file at {0}. Its content is empty.",
                    _storageFilePath);
                configuration = new StatusConfiguration();
            }
            return configuration;
        }

        /// <summary>
        /// Creates the parent directory first, since opening the file for writing fails when it is
        /// absent.
        /// </summary>
        public void Save(StatusConfiguration configuration)
        {
            FileHelper.CreateDirectoryIfNotExists(Path.GetDirectoryName(_storageFilePath));

            var serializer = new XmlObjectSerializer<StatusConfiguration>();
            using (var stream = File.OpenWrite(_storageFilePath))
            {
                // OpenWrite does not truncate, so without this a shorter document would leave
                // trailing bytes from the old file and break the XML.
                stream.SetLength(0);
                serializer.Serialize(stream, configuration);
            }
        }

        /// <summary>
        /// Default location is StatusConfiguration.xml in the directory FileHelper reports as
        /// current.
        /// </summary>
        private string getConfigurationFilePath()
        {
            return Path.Combine(FileHelper.GetCurrentDirectory(), "StatusConfiguration.xml");
        }

        private readonly string _storageFilePath;
    }

    /// <summary>
    /// Describes the behavior of atomic status forwarding to aggregation
    /// </summary>
    public class StatusConfiguration
    {
        /// <summary>
        /// Gets or sets the configuration of atomic status forwarding for subsystems
        /// </summary>
        public List<SubsystemStatusConfiguration> SubsystemConfiguration
        {
            get { return _subsystemConfiguration; }
            set { _subsystemConfiguration = value; }
        }

        /// <summary>
        /// Gets or sets the common strategy of atomic statuses forwarding
        /// </summary>
        public StatusForwardingStrategy StatusForwardingStrategy { get; set; }

        /// <summary>
        /// Initialized so a configuration built in code, or loaded from XML without this element,
        /// yields an empty list rather than null.
        /// </summary>
        private List<SubsystemStatusConfiguration> _subsystemConfiguration =
            new List<SubsystemStatusConfiguration>();
    }

    /// <summary>
    /// Describes the behavior of atomic status forwarding for a specific subsystem
    /// </summary>
    public class SubsystemStatusConfiguration
    {
        /// <summary>
        /// Gets or sets the subsystem for which the configuration is valid
        /// </summary>
        public string SubsystemId 
        { 
            get { return _subsystemId; }
            set { _subsystemId = value; }
        }

        /// <summary>
        /// Gets or sets the strategy of atomic status forwarding for queried component and its dependent components
        /// </summary>
        public StatusForwardingStrategy StatusForwardingStrategy { get; set; }

        /// <summary>
        /// Gets or sets the configuration of atomic status forwarding for queried component dependent components
        /// </summary>
        public List<ComponentConfiguration> DependentComponents
        {
            get { return _dependentComponents; }
            set { _dependentComponents = value; }
        }

        private string _subsystemId;
        /// <summary>
        /// Initialized to an empty list for the same reason, so callers can enumerate without a
        /// null check.
        /// </summary>
        private List<ComponentConfiguration> _dependentComponents = new List<ComponentConfiguration>();
    }
}
