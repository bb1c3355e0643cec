/*
 * Streams Azure AD audit events out of the tenant's audit log files whose time range begins at the
 * stored last-written time and runs to DateTime.MaxValue. Each file is read event by event through
 * an XmlReader until no event comes back. Only after a file is used up does the loader move its
 * last-written time to that file's LastEventTimeWritten. The enumeration is lazy, so the time
 * moves only as far as the caller reads.
 */
using System;
using System.Diagnostics;

using Ellavan.O365.AzureAd.ManagementApi;
using Ellavan.O365.AzureAd.EventChangeMatching;
using Ellavan.Common.Services.IO;
using System.Collections.Generic;

namespace Ellavan.O365.AzureAd
{
    internal class AdEventsLoader:ICollectionLoader<MaapiAzureAdEvent>
    {
        private readonly Guid _tenant = Guid.Empty;
        private readonly string _path;
        /// <summary>
        /// Lower bound for the file search. It changes during enumeration and not just in the
        /// constructor, so a later LoadMaapiEvents call starts from the last file that was fully
        /// read.
        /// </summary>
        private DateTime _mapiLastEventTimeWritten;

        public AdEventsLoader(Guid tenant, string path, DateTime mapiLastEventTimeWritten)
        {
            _tenant = tenant;
            _path = path;

            SetLastWritten(mapiLastEventTimeWritten);
        }

        public DateTime MapiLastEventTimeWritten
        {
            get { return _mapiLastEventTimeWritten; }
        }

        private void SetLastWritten(DateTime time)
        {
            _mapiLastEventTimeWritten = time;
        }

        public IEnumerable<MaapiAzureAdEvent> LoadMaapiEvents()
        {
            foreach (EventFile file in new RepositoryManager(new AzureAdAuditLogRepositoryPathManager(_tenant, _path).GetAuditLogPath())
                .GetFiles(MapiLastEventTimeWritten, DateTime.MaxValue))
            {
                Trace.TraceInformation("Loading events from file " + file.FileName + " started.");
                using (XmlReader<MaapiAzureAdEvent> reader = new XmlReader<MaapiAzureAdEvent>(file.FileName))
                {
                    // Read errors are traced and do not stop the loop. Any non-null event is
                    // yielded even if an error came with it. The first null event ends the current
                    // file.
                    while (true)
                    {
                        Exception e = null;
                        MaapiAzureAdEvent n = reader.SafeReadEvent(out e);
                        if (e != null)
                        {
                            Trace.TraceError(string.Format("Error loading events from file {0}:/n/t{1}", file.FileName, e));
                        }
                        if (n != null)
                        {
                            yield return n;
                            continue;
                        }
                        else
                        {
                            break;
                        }
                    }
                    // This is reached only when the caller keeps enumerating past the file's last
                    // event. If the caller stops early, the time stays at the previous file, and
                    // the next call reads this file again.
                    SetLastWritten(file.LastEventTimeWritten);
                }
            }
        }
    }
}
