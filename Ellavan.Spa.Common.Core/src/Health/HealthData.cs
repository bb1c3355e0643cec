/*
 * Serializable health snapshot carrying a version text, per-level log event counts, the log levels
 * not reported and two task completion flags. Constructors and the copy constructor create empty
 * containers and fill them, while the deserialization hook gives the containers and version holder
 * starting values, since data contract deserialization runs no constructor. The KnownType
 * attributes let the two nested health data types be carried where a HealthData is declared.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Ellavan.Spa.Common.Core.Logging;

namespace Ellavan.Spa.Common.Core.Health
{
    [KnownType(typeof (HostHealth.HostHealthData))]
    [KnownType(typeof (ItemHealth.ItemHealthData))]
    [DataContract]
    public class HealthData
    {
        /// <summary>
        /// Fixed at 1.0 and returned by GetCurrentVersion; an instance's own version comes from
        /// whatever version it was built or deserialized with.
        /// </summary>
        private static readonly Version CurrentVersion = new Version(1, 0);

        [DataMember]
        public string Version
        {
            get { return _version.Text; }
            set { _version.Text = value; }
        }

        [DataMember]
        public IDictionary<LogEventLevel, UInt32> LogEventsSummary { get { return _logEventsSummary; } }

        [DataMember]
        public HashSet<LogEventLevel> NotReportedLogLevels { get { return _notReportedLogLevels; } }

        /// <summary>
        /// The serialized name differs from the property name; keeping Name fixed keeps data
        /// written under that name readable if the property is renamed.
        /// </summary>
        [DataMember(Name = "IsDailyTaskHasBeenCompleted")]
        public bool IsDefaultDataColletionTaskHasBeenCompleted { get { return _isDefaultDataColletionTaskHasBeenCompleted; } set { _isDefaultDataColletionTaskHasBeenCompleted = value; } }

        [DataMember]
        public bool IsSynchronizationTaskHasBeenCompleted { get { return _isSynchronizationTaskHasBeenCompleted; } set { _isSynchronizationTaskHasBeenCompleted = value; } }

        public HealthData(Version version)
        {
            _version = new VersionHolder(version);
            SetupStructures();
            SetupLogLevelCollection();

            IsDefaultDataColletionTaskHasBeenCompleted = false;
            IsSynchronizationTaskHasBeenCompleted = false;
        }

        public HealthData(HealthData other)
        {
            if (other == null)
                throw new ArgumentNullException("other");
            _version = new VersionHolder(other._version);
            SetupStructures();
            SetupLogLevelCollection();

            // Entries are copied into this instance's own new containers, so later changes to
            // either object's containers do not affect the other.
            _logEventsSummary.Assign(other.LogEventsSummary);
            _notReportedLogLevels.Assign(other.NotReportedLogLevels);

            IsDefaultDataColletionTaskHasBeenCompleted = other.IsDefaultDataColletionTaskHasBeenCompleted;
            IsSynchronizationTaskHasBeenCompleted = other.IsSynchronizationTaskHasBeenCompleted;
        }

        public Version GetVersionNumber()
        {
            return _version.GetVersionNumber();
        }

        public static Version GetCurrentVersion()
        {
            return CurrentVersion;
        }

        private void SetupStructures()
        {
            _logEventsSummary = new Dictionary<LogEventLevel, uint>();
        }

        private void SetupLogLevelCollection()
        {
            _notReportedLogLevels = new HashSet<LogEventLevel>();
        }

        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            // When version displays information about DC server whose version less that 1.4.14270,
            // serialized HealthData object does not have info about Version property, and it deserializes to null value,
            // which leads to NullReferenceException in CompatibilityChecker class.
            _version = _version ?? new VersionHolder();

            // On a stream that lacks these members the containers stay empty rather than null.
            if (_logEventsSummary == null)
                SetupStructures();

            if (_notReportedLogLevels == null)
                SetupLogLevelCollection();
        }

        private bool _isDefaultDataColletionTaskHasBeenCompleted;
        private bool _isSynchronizationTaskHasBeenCompleted;
        private VersionHolder _version;

        private IDictionary<LogEventLevel, UInt32> _logEventsSummary;
        private HashSet<LogEventLevel> _notReportedLogLevels;
    }
}
