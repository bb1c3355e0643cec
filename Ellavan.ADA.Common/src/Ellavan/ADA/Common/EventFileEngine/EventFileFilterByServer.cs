using System;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.ADA.Common.EventFileEngine
{
    /// <summary>
    /// Filter of event files by servers.
    /// </summary>
    public class EventFileFilterByServer : IFilter<EllaVanEventFile>
    {
        /// <summary>
        /// Latest state of event files by servers.
        /// </summary>
        private List<EllaVanFileByServer> m_saveServers;
        private EventHandler<FilterMatchedEventArgs<EllaVanEventFile>> m_matchedf;
        /// <summary>
        /// Create the instance of event file filter by server
        /// </summary>
        /// <param name="lastServers">Latest state of event files by servers.</param>
        public EventFileFilterByServer(List<EllaVanFileByServer> lastServers)
        {
            m_saveServers = lastServers;
        }
        /// <summary>
        /// Filter an event file.
        /// </summary>
        /// <param name="eventFile">Event file to filter.</param>
        /// <returns>True if event file matches, otherwise - false.</returns>
        public bool Filter(EllaVanEventFile eventFile)
        {
            // With no saved state for this computer, every file matches.
            bool match = true;
            // if no last saved for computer then all selected
            var saveFile = m_saveServers.FirstOrDefault(s => s.serverName.Equals(eventFile.ComputerName, StringComparison.OrdinalIgnoreCase));
            if (saveFile != null)
            {
                // Throws if a saved server has an empty file list, unlike GetEntries, which checks
                // the count.
                var lastSavedAdevtFile = saveFile.files[0];
                // Only files ordering strictly after the saved one pass, so the file equal to the
                // saved one is not reloaded.
                match = eventFile.CompareTo(lastSavedAdevtFile) > 0;
            }


            if (match)
            {
                // Raised only for matching files, which is what lets the history track only files
                // that will be read.
                if (m_matchedf != null)
                    m_matchedf(this, new FilterMatchedEventArgs<EllaVanEventFile>(eventFile));
            }
            return match;
        }

        public event EventHandler<FilterMatchedEventArgs<EllaVanEventFile>> Matched
        {
            add
            {
                // Lock-free subscribe: retries the combine until no other thread changed the
                // delegate between read and swap.
                var handler = m_matchedf;
                EventHandler<FilterMatchedEventArgs<EllaVanEventFile>> snapshot;
                do
                {
                    snapshot = handler;
                    var newhandler = (EventHandler<FilterMatchedEventArgs<EllaVanEventFile>>)Delegate.Combine(snapshot, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref m_matchedf, newhandler, snapshot);
                } while (handler != snapshot);
            }
            remove
            {
                // Same compare-and-swap retry as add, so a concurrent add or remove is never lost.
                var handler = m_matchedf;
                EventHandler<FilterMatchedEventArgs<EllaVanEventFile>> snapshot;
                do
                {
                    snapshot = handler;
                    var newhandler = (EventHandler<FilterMatchedEventArgs<EllaVanEventFile>>)Delegate.Remove(snapshot, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref m_matchedf, newhandler, snapshot);
                } while ( handler != snapshot );
            }
        }
    }
}
