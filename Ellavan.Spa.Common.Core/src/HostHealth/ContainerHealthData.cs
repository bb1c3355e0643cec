using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Ellavan.Spa.Common.Core.Logging;

namespace Ellavan.Spa.Common.Core.HostHealth
{
    /// <summary>
    /// The information about Enterprise Auditor Express events health.
    /// </summary>
    [DataContract]
    public class ContainerHealthData
    {
        #region Fields

        private bool isDailyTaskHasBeenCompleted;
        private bool isSynchronizationTaskHasBeenCompleted;

        private IDictionary<string, ItemHealth.ItemHealthData> itemToHealthDataMap;

        // NOTE: The container specified due to the following reason. 
        // Shallow copy creation operation of the IDictionary<T, K> instance doesn't impact on bitness.
        // When this property is serialized like Dictionary<T, K> the bit version is specified in header.
        private IDictionary<LogEventLevel, uint> logEventsSummary;
        private HashSet<LogEventLevel> notReportedLogLevels;

        #endregion
        #region .ctor

        /// <summary>
        /// Initializes a new instance of the <see cref="ContainerHealthData"/> class.
        /// </summary>
        public ContainerHealthData()
        {
            // Every container is created before any property is read, so a new instance never
            // exposes a null collection.
            InitializeContainers();

            // A fresh record starts with neither task marked as done.
            IsDefaultDataColletionTaskHasBeenCompleted = false;
            IsSynchronizationTaskHasBeenCompleted = false;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ContainerHealthData"/> class.
        /// </summary>
        /// <param name="other">
        /// The object for copying the instance <see cref="ContainerHealthData"/> from.
        /// </param>
        /// <exception cref="ArgumentNullException">The received parameter value is <see langword="null"/>.</exception>
        public ContainerHealthData(ContainerHealthData other)
        {
            if (null == other)
                throw new ArgumentNullException(nameof(other));

            // The containers are fresh instances, so later changes to this copy never reach the
            // source collections.
            InitializeContainers();

            // Only the event counts and pending levels are copied; the item health map stays empty
            // in the copy.
            logEventsSummary.Assign(other.LogEventsSummary);
            notReportedLogLevels.Assign(other.NotReportedLogLevels);

            IsDefaultDataColletionTaskHasBeenCompleted = other.IsDefaultDataColletionTaskHasBeenCompleted;
            IsSynchronizationTaskHasBeenCompleted = other.IsSynchronizationTaskHasBeenCompleted;
        }

        #endregion
        #region Properties

        /// <summary>
        /// Gets the container with items that have recent items health data.
        /// </summary>
        [DataMember]
        public IDictionary<string, ItemHealth.ItemHealthData> ItemToHealthDataMap => itemToHealthDataMap;

        /// <summary>
        /// Gets the container with information about log events count grouped by log level.
        /// </summary>
        [DataMember]
        public IDictionary<LogEventLevel, uint> LogEventsSummary => logEventsSummary;

        /// <summary>
        /// Gets the container with log levels that are not reported.
        /// </summary>
        [DataMember]
        public HashSet<LogEventLevel> NotReportedLogLevels => notReportedLogLevels;

        /// <summary>
        /// Gets or sets a value indicating whether the data processing task has been completed.
        /// </summary>
        // NOTE: The name "IsDailyTaskHasBeenCompleted" is used for maintaining backward serialization compatibility. 
        [DataMember(Name = "IsDailyTaskHasBeenCompleted")]
        public bool IsDefaultDataColletionTaskHasBeenCompleted
        {
            // The field name matches the serialized name, while the property carries the newer
            // name.
            get { return isDailyTaskHasBeenCompleted; }
            set { isDailyTaskHasBeenCompleted = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the synchronization task of data has been processed.
        /// </summary>
        [DataMember]
        public bool IsSynchronizationTaskHasBeenCompleted
        {
            get { return isSynchronizationTaskHasBeenCompleted; }
            set { isSynchronizationTaskHasBeenCompleted = value; }
        }

        #endregion
        #region Methods

        private void InitializeContainers()
        {
            InitializeItemToHealthDataMap();
            InitializeLogLevelToEventCountMap();
            InitializeReportedLogLevelsContainer();
        }

        private void InitializeItemToHealthDataMap()
        {
            itemToHealthDataMap = new Dictionary<string, ItemHealth.ItemHealthData>();
        }

        private void InitializeLogLevelToEventCountMap()
        {
            logEventsSummary = new Dictionary<LogEventLevel, uint>();
        }

        private void InitializeReportedLogLevelsContainer()
        {
            notReportedLogLevels = new HashSet<LogEventLevel>();
        }

        /// <summary>
        /// DataContractSerializer does not run constructors, so without this hook a payload lacking
        /// a member would leave its container null.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            // Each container is created only when it is still null, so an existing instance is not
            // replaced.
            if (null == logEventsSummary)
                InitializeLogLevelToEventCountMap();

            if (null == itemToHealthDataMap)
                InitializeItemToHealthDataMap();

            if (null == notReportedLogLevels)
                InitializeReportedLogLevelsContainer();
        }

        #endregion
    }
}
