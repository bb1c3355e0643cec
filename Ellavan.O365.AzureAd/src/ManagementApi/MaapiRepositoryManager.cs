using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Ellavan.O365.AzureAd.MsGraph;

namespace Ellavan.O365.AzureAd.ManagementApi
{
    public class MaapiRepositoryManager : IEventFileRepositoryManager
    {
        private readonly string _repository;

        public MaapiRepositoryManager(string repository)
        {
            _repository = repository;
        }

        /// <summary>
        /// Method returns all Maapi event files (nnnn.evtx) of the repository.
        /// </summary>
        /// <returns>Collection of EventFile objects.</returns>
        public Collection<EventFile> GetFiles()
        {
            // Passes the widest possible range; since the lower bound is exclusive, a file whose
            // last event time equals DateTime.MinValue is still dropped.
            return GetFiles(DateTime.MinValue, DateTime.MaxValue);
        }

        /// <summary>
        /// Method returns Maapi event files (nnnn.evtx) whose last event was written within specified date range.
        /// </summary>
        /// <param name="from">Start of the range.</param>
        /// <param name="to">End of the range.</param>
        /// <returns>Collection of EventFile objects.</returns>
        public Collection<EventFile> GetFiles(DateTime from, DateTime to)
        {
            // Filters on the time of the last event in each file, not on the file's creation time.
            return GetFiles(@from, to, e => e.LastEventTimeWritten);
        }

        /// <summary>
        /// Method returns event files whose value of the range expression lies within the range specified,
        /// sorted by creation time and then by last event time written.
        /// </summary>
        /// <param name="fileCreationRangeFrom">Start of the range.</param>
        /// <param name="fileCreationRangeTo">End of the range.</param>
        /// <param name="sortingExpression">Range expression.</param>
        private Collection<EventFile> GetFiles(DateTime fileCreationRangeFrom, DateTime fileCreationRangeTo,
            Func<EventFile, DateTime> sortingExpression)
        {
            // A missing repository directory yields an empty collection rather than an exception.
            var files = new List<EventFile>();
            if (Directory.Exists(_repository))
            {
                var eventFileNames = Directory.GetFiles(_repository, "*.evtx");
                foreach (var fileName in eventFileNames)
                {
                    EventFile ef;
                    // Files whose names or contents the parser rejects are skipped without error,
                    // so the result can be shorter than the *.evtx listing.
                    if (MaapiEventFileParser.TryParse(fileName, out ef))
                    {
                        files.Add(ef);
                    }
                }
                // Sorting happens before filtering, so the survivors keep this order: creation
                // time first, then last event time as the tie-breaker.
                files = files.OrderBy(e => e.CreationTime).ThenBy(e => e.LastEventTimeWritten).ToList();
                // Walks backwards so that RemoveAt does not shift the indexes still to be visited.
                for (var i = files.Count - 1; i >= 0; i--)
                {
                    //searching range is (from to]
                    if (!(sortingExpression.Invoke(files[i]) > fileCreationRangeFrom && sortingExpression.Invoke(files[i]) <= fileCreationRangeTo))
                    {
                        files.RemoveAt(i);
                    }
                }
            }
            return new Collection<EventFile>(files);
        }
    }
}
