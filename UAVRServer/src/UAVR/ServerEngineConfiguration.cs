/*
 * Holds the server engine's tuning settings as a lazily created, process-wide singleton. The first
 * access to Instance builds it with an AppConfigProvider, and the constructor reads each setting
 * once. A setting that is absent or fails to parse takes the default written beside it, and each
 * outcome is logged at debug level. Because the fields are readonly and the instance is built only
 * once, later edits to the config file are not seen.
 */
namespace UAVR
{
    using System;

    using Ellavan.UAVR.ServerLib.Configuration;

    using UAVR.Common;
    using UAVR.Common.Configuration;

    /// <summary>
    /// ServerConfiguration
    /// </summary>
    public class ServerEngineConfiguration
    {
        #region Defaults

        /// <summary>
        /// Readonly fields can be passed as out arguments only inside a constructor, which is why
        /// all settings are read there.
        /// </summary>
        public readonly int AdditionalWorkersCount;

        public readonly TimeSpan DeferredTaskReadyCheckInterval;

        public readonly TimeSpan DefaultReDeferrPeriod;

        public readonly TimeSpan WorkersCorrectStopTimeout;

        public readonly TimeSpan WorkersInteruptTimeout;

        public readonly TimeSpan ConfigurationCheckInterval;

        public readonly TimeSpan ComputerSourceRefreshInterval;

        public readonly TimeSpan AgentInstallationTaskInterval;

        public readonly TimeSpan InstallationRetryingPeriod;

        public readonly TimeSpan RegistryBasedTaskEnabledCheckInteval;

        public readonly TimeSpan ManagedObjectTaskFailDelay;

        public readonly TimeSpan ConfigBasedTaskEnabledCheckInteval;

        public readonly TimeSpan MailTaskRescheduleOnSuccess;

        public readonly TimeSpan SessionReplicationRescheduleOnSuccess;

        public readonly TimeSpan EventlogMessageSkipDuplicationInterval;

        public readonly int WCFMaxReceivedMessageSize;

        #endregion        

        #region Private Fields

        /// <summary>
        /// Logger
        /// </summary>
        private readonly ILogger logger;

        /// <summary>
        /// The config provider.
        /// </summary>
        private readonly IServerEngineConfigurationProvider configProvider;

        /// <summary>
        /// Singleton instance
        /// </summary>
        private static volatile ServerEngineConfiguration serverConfiguration;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Private, so Instance is the only way to create it. logger and configProvider must be set
        /// first, because every TryReadItem call below uses them.
        /// </summary>
        private ServerEngineConfiguration(ILogger logger, IServerEngineConfigurationProvider configProvider)
        {
            this.logger = logger;

            this.configProvider = configProvider;

            // Reading properties from configuration 
            this.TryReadItem(ServerEngineConfigurationConstants.AdditionalWorkersCount, out AdditionalWorkersCount, 10);
            // TimeSpan settings use TimeSpan.Parse syntax. For example, "00:00:30" gives 30
            // seconds, while "30" alone parses as 30 days.
            this.TryReadItem(ServerEngineConfigurationConstants.DeferredTaskReadyCheckInterval, out DeferredTaskReadyCheckInterval, TimeSpan.FromSeconds(10));
            this.TryReadItem(ServerEngineConfigurationConstants.DefaultReDeferrPeriod, out DefaultReDeferrPeriod, TimeSpan.FromMinutes(1));
            this.TryReadItem(ServerEngineConfigurationConstants.WorkersCorrectStopTimeout, out WorkersCorrectStopTimeout, TimeSpan.FromSeconds(10));
            this.TryReadItem(ServerEngineConfigurationConstants.WorkersInteruptTimeout, out WorkersInteruptTimeout, TimeSpan.FromSeconds(10));
            this.TryReadItem(ServerEngineConfigurationConstants.ConfigurationCheckInterval, out ConfigurationCheckInterval, TimeSpan.FromSeconds(30));
            this.TryReadItem(ServerEngineConfigurationConstants.ComputerSourceRefreshInterval, out ComputerSourceRefreshInterval, TimeSpan.FromMinutes(1));
            this.TryReadItem(ServerEngineConfigurationConstants.AgentInstallationTaskInterval, out AgentInstallationTaskInterval, TimeSpan.FromSeconds(10));
            this.TryReadItem(ServerEngineConfigurationConstants.InstallationRetryingPeriod, out InstallationRetryingPeriod, TimeSpan.FromHours(1));
            this.TryReadItem(ServerEngineConfigurationConstants.ManagedObjectTaskFailDelay, out ManagedObjectTaskFailDelay, TimeSpan.FromHours(1));
            this.TryReadItem(ServerEngineConfigurationConstants.RegistryBasedTaskEnabledCheckInteval, out RegistryBasedTaskEnabledCheckInteval, TimeSpan.FromMinutes(1));
            this.TryReadItem(ServerEngineConfigurationConstants.ConfigBasedTaskEnabledCheckInteval, out ConfigBasedTaskEnabledCheckInteval, TimeSpan.FromHours(1));
            this.TryReadItem(ServerEngineConfigurationConstants.MailTaskRescheduleOnSuccess, out MailTaskRescheduleOnSuccess, TimeSpan.FromMinutes(1));
            this.TryReadItem(ServerEngineConfigurationConstants.SessionReplicationRescheduleOnSucces, out SessionReplicationRescheduleOnSuccess, TimeSpan.FromMinutes(1));
            this.TryReadItem(ServerEngineConfigurationConstants.EventlogMessageSkipDuplicationInterval, out EventlogMessageSkipDuplicationInterval, TimeSpan.FromHours(1));
            // This is an integer whose default is 1024 * 1024 = 1048576. A value such as "2097152"
            // replaces it, while "2MB" fails to parse and leaves the default.
            this.TryReadItem(ServerEngineConfigurationConstants.WCFMaxReceivedMessageSize, out WCFMaxReceivedMessageSize, 1024 * 1024);
        }

        #endregion

        #region Public Properties

        /// <summary>Gets the Instance.</summary>
        public static ServerEngineConfiguration Instance
        {
            // Double-checked locking: the unlocked check keeps later reads cheap, and the second
            // check inside the lock stops two threads that both saw null from building two
            // instances. volatile makes the published reference visible to other threads.
            get
            {
                if (serverConfiguration == null)
                {
                    lock (mutex)
                    {
                        if (serverConfiguration == null)
                        {
                            serverConfiguration = new ServerEngineConfiguration(TraceService.ConfigurationLogger,
                                                                           new AppConfigProvider());
                        }
                    }
                }

                return serverConfiguration;
            }
        }

        #endregion

        #region Private Members

        /// <summary>
        /// Initialized with the class's static fields, before Instance can first lock on it.
        /// </summary>
        private static object mutex = new object();

        /// <summary>
        /// Try to read item from configuration
        /// </summary>
        private bool TryReadItem<T>(string itemName, ref T item)
        {
            // A null from the provider (missing key) short-circuits to false without parsing. On
            // false, the caller's item keeps the value it already had.
            string stringValue = this.configProvider.GetRawData(itemName);

            return stringValue != null && this.TryParse(stringValue, ref item);
        }

        private bool TryReadItem<T>(string itemName, out T item, T defaultValue)
        {
            T value = default(T);

            // The out parameter gets the parsed value on success and defaultValue otherwise. For
            // example, a missing AdditionalWorkersCount yields 10.
            if (this.TryReadItem(itemName, ref value))
            {
                item = value;

                this.logger.Debug("Item '{0}' from configuration : {1}", itemName, value);

                return true;
            }

            item = defaultValue;

            this.logger.Debug("Item '{0}' from configuration is default : {1}", itemName, defaultValue);

            return false;
        }

        /// <summary>Try to parse string value to expected type.</summary>
        private bool TryParse<T>(string stringValue, ref T value)
        {
            // value is written only on success, so a failed parse leaves the caller's value
            // untouched.
            T result = default (T);
            try
            {
                // TimeSpan and DateTime use their own Parse methods. ChangeType then returns the
                // boxed value as is, since it already has the target type.
                if (typeof (T) == typeof (TimeSpan))
                {
                    result = (T)System.Convert.ChangeType(TimeSpan.Parse(stringValue), typeof(T));
                }
                else if (typeof (T) == typeof (DateTime))
                {
                    result = (T)System.Convert.ChangeType(DateTime.Parse(stringValue), typeof(T));
                }
                else
                {
                    // Other types go through Convert.ChangeType with the current culture. "25" for
                    // an int gives 25, while "abc" throws FormatException, which the catch below
                    // turns into a warning and false.
                    result = (T)System.Convert.ChangeType(stringValue, typeof(T));
                }


                if (result != null)
                {
                    value = result;
                    return true;
                }
            }
            catch (Exception e)
            {
                // Parse errors never escape. Each is logged with the target type and raw string,
                // and the caller falls back to its default.
                this.logger.Warning("Unable to parse '{0}' from '{1}'. {2}", typeof(T), stringValue, e.Message);
            }

            return false;
        }

        #endregion
    }
}
