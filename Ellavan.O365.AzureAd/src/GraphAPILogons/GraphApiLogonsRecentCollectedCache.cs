/*
 * Tracks logon event Ids already collected, so overlapping collection windows don't persist an
 * event twice. ReadToCache preloads Ids from persisted files whose sign-in range overlaps the
 * requested window. CommitLogonsPage adds Ids as the current run persists batches. CheckPresent
 * checks the preloaded list first, then the current one, and counts hits in each. Both lists are
 * plain lists searched linearly by Id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Ellavan.Common.AzureApi.GraphApi.GraphReports;
using Ellavan.Common.Services;
using Ellavan.Common.Services.IO;

namespace Ellavan.O365.AzureAd.GraphApiLogons
{
    public class GraphApiLogonsRecentCollectedCache
    {
        /// <summary>
        /// Only the repository constructor sets this; ProcessFiles combines it with each LogonFile
        /// name to open the file.
        /// </summary>
        private string _persistedDirectory;

        private List<string> _initialCache = new List<string>();       // cached events: logons persisted in previous collect intervals

        private List<string> _cachedEvents = new List<string>();     // forming new cache while collecting

        /// <summary>
        /// Incremented only on hits against the preloaded list; the total below counts hits in
        /// either list.
        /// </summary>
        private int _statisticsInitHit  = 0;      // statistics: count of initial hits

        private int _statisticsTotalHit = 0;      // statistics: count of all hits


        public GraphApiLogonsRecentCollectedCache(string repository)
        {
            this._persistedDirectory = repository;
        }       

        public GraphApiLogonsRecentCollectedCache()
        {
            
        }

        public int InitialCacheHinted => _statisticsInitHit;     // used to check hint

        public int InitialCacheCount => _initialCache.Count;     // used to check hint

        public int TotalCacheHinted => _statisticsTotalHit;     // used to check counts of skipped traces due to caching different collect intervals

        /// <summary>
        /// Both bounds are widened by five minutes, e.g. 10:00–11:00 becomes 09:55–11:05. Files and
        /// individual events are then matched against the widened window.
        /// </summary>
        public void ReadToCache(LogonRepositoryManager repoManager, DateTime from, DateTime to)
        {
            System.Diagnostics.Trace.TraceInformation("Start of preloading cache of recent logons");

            // addition of arbitrary values to make delta between logon log entry and these values
            from = from.AddMinutes(-5.0);
            to   = to.AddMinutes(5.0);

            System.Diagnostics.Trace.TraceInformation("Search range: [" + from.ToString(ToStringFormats.DateTimeInvariant) + ";" + to.ToString(ToStringFormats.DateTimeInvariant) + "]");

            var repoFiles = repoManager.GetFiles(from, to);

            ProcessFiles(repoFiles, from, to);
        }

        private void ProcessFiles(IEnumerable<LogonFile> repoFiles, DateTime @from, DateTime to)
        {
            foreach (LogonFile item in repoFiles)
            {                
                // Skips files whose [Min, Max] sign-in range lies entirely outside the window;
                // touching ranges are kept.
                if (item.MinSignInDateTime > to || item.MaxSignInDateTime < @from)
                {
                    continue;
                }

                try
                {
                    using (var fs = File.OpenRead(Path.Combine(_persistedDirectory, item.FileName)))
                    using (var reader = new XmlReader<GraphApiLogonEvent>(fs))
                    {
                        GraphApiLogonEvent evt;

                        while ((evt = reader.ReadEvent()) != null)
                        {
                            // A file can overlap the window yet hold events outside it, so each
                            // event is checked too. Both bounds are inclusive.
                            if (evt.SigninDateTime > to)
                            {
                                continue;
                            }

                            if (evt.SigninDateTime < @from)
                            {
                                continue;
                            }

                            var eventKey = CreateKey(evt);

                            if (!this._initialCache.Contains(eventKey))
                            {
                                this._initialCache.Add(eventKey);

                                TraceHelper.TraceVerbose("C: " + eventKey);
                            }
                        }
                    }                    
                }
                catch (Exception e)
                {
                    System.Diagnostics.Trace.TraceInformation(string.Format("Exception while processing file {0}: {1}. Probably tampered file", Path.Combine(_persistedDirectory, item.FileName), e));
                }
            }
                       
        }

        /// <summary>
        /// Called by the file processor after a batch file is persisted. Ids already in either list
        /// are not added again; those are counted as hits by CheckPresent.
        /// </summary>
        public void CommitLogonsPage(IEnumerable<LogonEventRestricted> batch)
        {
            // new logon event was collected. Need to store it into processed cache also

            foreach (var all in batch)
            {
                if (CheckPresent(all))
                {
                    continue;
                }

                this._cachedEvents.Add(CreateKey(all));
            }
            
        }     

        /// <summary>
        /// Both CreateKey overloads must return the same value for an event, since keys from files
        /// and from live batches are compared.
        /// </summary>
        private static string CreateKey(GraphApiLogonEvent e)
        {
            return e.Id;
        }

        public static string CreateKey(LogonEventRestricted evt)
        {
            return evt.Id;
        }

        /// <summary>
        /// Null events are reported as absent. A preloaded Id counts toward both statistics, an Id
        /// from the current run only toward the total.
        /// </summary>
        public bool CheckPresent(LogonEventRestricted evt)
        {
            if (evt == null)
            {
                return false;
            }

            var eventKey = CreateKey(evt);

            if (this._initialCache.Contains(eventKey))
            {
                this._statisticsInitHit++;                      // previous collect
                this._statisticsTotalHit++;                     // current collect

                TraceHelper.TraceVerbose("Skipped event (already collected): " + eventKey);

                return true;
            }

            if (!this._cachedEvents.Contains(eventKey))
            {
                return false;
            }

            // already processed within the current collect
            this._statisticsTotalHit++;

            TraceHelper.TraceVerbose("Skipped event (already processed): " + eventKey);

            return true;
        }
    }
}
