namespace Ellavan.Spa.Common.Core.Tasks
{
    using System;

    using Ellavan.Spa.Common.Core.Configurations;

    /// <summary>
    /// Provides parameters available to tasks responsible for report generation. The instance
    /// service (171) returns it to the host (172) over WCF, which serializes its fields.
    /// </summary>
    [Serializable]
    public class ChangeSummaryReportParameters
    {
        /// <summary>
        /// All four values are fixed at construction; this object has no setters.
        /// </summary>
        private readonly HostItemKey _key;
        private readonly string _dataPath;
        private readonly DateTime _reportTime;
        private readonly string _healthDataPath;


        /// <summary>
        /// Initializes a new instance of the <see cref="ChangeSummaryReportParameters" /> class.
        /// </summary>
        public ChangeSummaryReportParameters(HostItemKey key, string dataPath, string healthDataPath, DateTime reportTime)
        {
            // The key and both paths are required, so a null argument fails here rather than later
            // during report generation. Empty strings are accepted.
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            if (dataPath == null)
            {
                throw new ArgumentNullException(nameof(dataPath));
            }

            if (healthDataPath == null)
            {
                throw new ArgumentNullException(nameof(healthDataPath));
            }

            _key = key;
            _dataPath = dataPath;
            // The report time is a value type and is stored as given, with no check on its kind or
            // range.
            _reportTime = reportTime;
            _healthDataPath = healthDataPath;
        }

        /// <summary>
        /// Returns key of item reports are being generated for.
        /// </summary>
        /// <value>The key of item reports are being generated for.</value>
        public HostItemKey Key
        {
            get
            {
                return this._key;
            }
        }

        /// <summary>
        /// Gets the path to the data directory.
        /// </summary>
        /// <value>The path to the data directory.</value>
        public string DataPath
        {
            get
            {
                return this._dataPath;
            }
        }

        /// <summary>
        /// Gets the path to the health data directory.
        /// </summary>
        /// <value>The path to the health data directory.</value>
        public string HealthDataPath
        {
            get
            {
                return this._healthDataPath;
            }
        }

        /// <summary>
        /// Gets the moment of report generation.
        /// </summary>
        /// <value>The moment of report generation.</value>
        public DateTime ReportTime
        {
            get
            {
                return this._reportTime;
            }
        }
    }
}
