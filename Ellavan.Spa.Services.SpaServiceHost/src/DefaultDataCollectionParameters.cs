using Ellavan.Spa.Common.Core.Configurations.Interfaces;

namespace Ellavan.Spa.Services.SpaServiceHost
{
    using System;

    /// <summary>
    /// Represents default data collection parameters from configuration
    /// </summary>
    internal class DefaultDataCollectionParameters
    {
        /// <summary>
        /// Built once per instance and never reassigned, so callers always see the same
        /// configuration object for the life of these parameters.
        /// </summary>
        private readonly ReportConfiguration m_ReportConfiguration;
        private DateTime m_FirstStartCollectionTime;
        private DateTime m_StartCollectionTime;

        /// <summary>
        /// Creates new instance of <see cref="DefaultDataCollectionParameters"/> 
        /// </summary>
        public DefaultDataCollectionParameters()
        {
            // The parameterless form leaves both collection times at DateTime's default value.
            m_ReportConfiguration = new ReportConfiguration();
        }

        /// <summary>
        /// Creates new instance of <see cref="DefaultDataCollectionParameters"/> with specified parameters
        /// </summary>
        /// <param name="reportConfiguration">Report configuration</param>
        /// <param name="startCollectionTime">Time when data collection shoud be started</param>
        public DefaultDataCollectionParameters(ReportConfiguration reportConfiguration, DateTime startCollectionTime)
        {
            // Null is rejected up front because the copy constructor below would otherwise receive
            // it.
            if (reportConfiguration == null)
            {
                throw new ArgumentNullException("reportConfiguration");
            }

            // A copy is stored so later changes to the caller's configuration do not alter these
            // parameters.
            m_ReportConfiguration = new ReportConfiguration(reportConfiguration);
            FirstStartCollectionTime = startCollectionTime;
            // Both times start equal; only StartCollectionTime is expected to move afterwards,
            // while FirstStartCollectionTime keeps the first value.
            StartCollectionTime = FirstStartCollectionTime;
        }

        /// <summary>
        /// Get report configuration <see cref="ReportConfiguration"/> 
        /// </summary>
        public ReportConfiguration ReportConfiguration
        {
            get { return m_ReportConfiguration; }
        }

        /// <summary>
        /// Gets or sets time when service was started firstly - since application installation
        /// </summary>
        public DateTime FirstStartCollectionTime
        {
            get { return m_FirstStartCollectionTime; }
            set { m_FirstStartCollectionTime = value; }
        }

        /// <summary>
        /// Gets or sets time when data collection shoud be started
        /// </summary>
        public DateTime StartCollectionTime
        {
            get { return m_StartCollectionTime; }
            set { m_StartCollectionTime = value; }
        }
    }
}
