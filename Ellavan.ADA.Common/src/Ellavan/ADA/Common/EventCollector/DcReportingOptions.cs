/*
 * Three separate on/off switches for trace level, warnings and error reporting, each false on a
 * new instance. Clone returns a new object that carries the same three values.
 */
using System;

using Ellavan.Common.Services;

namespace Ellavan.ADA.Common.EventCollector
{
    public class DcReportingOptions : ICloneable<DcReportingOptions>
    {
        private bool useHighTraceLevel;
        private bool suppressWarnings;
        private bool useSmartErrorReporting;

        public bool UseHighTraceLevel
        {
            get { return useHighTraceLevel; }
            set { useHighTraceLevel = value; }
        }

        public bool SuppressWarnings
        {
            get { return suppressWarnings; }
            set { suppressWarnings = value; }
        }

        public bool UseSmartErrorReporting
        {
            get { return useSmartErrorReporting; }
            set { useSmartErrorReporting = value; }
        }

        /// <summary>
        /// Copies each flag by hand, so a flag added to this class stays false in copies until it
        /// is also copied here.
        /// </summary>
        public DcReportingOptions Clone()
        {
            DcReportingOptions copy = new DcReportingOptions();
            copy.SuppressWarnings = SuppressWarnings;
            copy.UseHighTraceLevel = UseHighTraceLevel;
            copy.UseSmartErrorReporting = UseSmartErrorReporting;
            return copy;
        }
    }
}
