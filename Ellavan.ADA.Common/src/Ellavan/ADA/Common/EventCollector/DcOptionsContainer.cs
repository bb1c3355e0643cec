/*
 * Bundles a collection-options object, a reporting-options object and a SkipOption value, each set
 * once by the constructor and exposed through getters only. SkipOption is None unless given.
 */
using System;

using Ellavan.Common.Services;

namespace Ellavan.ADA.Common.EventCollector
{
    public class DcOptionsContainer : ICloneable<DcOptionsContainer>
    {
        private DcCollectOptions collectOptions;
        private DcReportingOptions reportingOptions;
        private SkipOption skipOption;

        public DcOptionsContainer(DcCollectOptions collectOptions, DcReportingOptions reportingOptions, SkipOption skipOption = SkipOption.None)
        {
            this.collectOptions = collectOptions;
            this.reportingOptions = reportingOptions;
            this.skipOption = skipOption;
        }

        public DcCollectOptions CollectOptions
        {
            get { return collectOptions; }
        }

        public DcReportingOptions ReportingOptions
        {
            get { return reportingOptions; }
        }

        public SkipOption SkipOption
        {
            get { return skipOption; }
        }

        /// <summary>
        /// Builds the new container from each options object's own Clone and the same SkipOption
        /// value. If either options object was passed in as null, this throws
        /// NullReferenceException.
        /// </summary>
        public DcOptionsContainer Clone()
        {
            return new DcOptionsContainer(CollectOptions.Clone(), ReportingOptions.Clone(), SkipOption);
        }
    }
}
