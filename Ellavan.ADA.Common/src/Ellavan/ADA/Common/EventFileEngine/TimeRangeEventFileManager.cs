/*
 * Reads event log entries for a time window in two stages. A TimeRangeEventFileFilter limits which
 * event files TempRepositoryEventLogManager reads, and GetEntries then drops each entry whose own
 * timestamp lies outside From to To.
 */
using System;
using System.Collections.Generic;

using Ellavan.ADA.Common.EventAnalysis;
using Ellavan.Common.Services;

namespace Ellavan.ADA.Common.EventFileEngine
{
	public class TimeRangeEventFileManager : IEventLogManager
    {
        private IFilter<EllaVanEventFile> m_filter;
        private IEventLogManager m_reader;
        private string m_repository;
        private DateTime m_from;
        private DateTime m_to;

        public TimeRangeEventFileManager(string domainName, string repository, DateTime from, DateTime to)
        {
            From = from;
            To = to;

            TraceHelper.TraceVerbose("TimeRangeEventFileManager from:{0} to:{1}", from, to);
            m_filter = new TimeRangeEventFileFilter(from, to);
            m_reader = new TempRepositoryEventLogManager(domainName, repository, m_filter); ;
        }

        public string Repository
        {
            get => this.m_repository;
            private set => this.m_repository = value;
        }

        public DateTime From
        {
            get => this.m_from;
            private set => this.m_from = value;
        }

        public DateTime To
        {
            get => this.m_to;
            private set => this.m_to = value;
        }


        #region IEventLogManager Members

        /// <summary>
        /// Lazy: each enumeration calls the inner reader's GetEntries again and filters as it goes.
        /// </summary>
        public IEnumerable<ELEntry> GetEntries()
        {
            foreach (ELEntry e in m_reader.GetEntries())
            {
                // Both bounds are inclusive; this per-entry check applies on top of the file-level
                // filter.
                if (e.m_dt >= From && e.m_dt <= To)
                {
                    yield return e;
                }
            }
        }

        #endregion

    }
}
