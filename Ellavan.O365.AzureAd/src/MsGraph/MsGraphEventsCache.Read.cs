// The lost half of MsGraphEventsCache: an event's cache id, and the reading of one event file
// (written by MsGraphEventProcessor through XmlWriter<MaapiAzureAdEvent>) into the ids it holds.
using System.Collections.Generic;
using System.Diagnostics;
using Ellavan.Common.Services.IO;
using Ellavan.O365.AzureAd.ManagementApi;

namespace Ellavan.O365.AzureAd.MsGraph
{
    public partial class MsGraphEventsCache<T>
    {
        /// <summary>An event is known by its audit record id.</summary>
        private static string BuildEventId(MaapiAzureAdEvent evt) => evt.Id.ToString();

        /// <summary>
        /// A read error is traced and reading goes on; the file's timestamp is the time of its
        /// last event.
        /// </summary>
        private static EventFileContent ReadEventFile(EventFile file)
        {
            var ids = new List<string>();
            using (var reader = new XmlReader<MaapiAzureAdEvent>(file.FileName))
            {
                while (true)
                {
                    MaapiAzureAdEvent evt = reader.SafeReadEvent(out var error);
                    if (error != null)
                        Trace.TraceError("Error reading events from file " + file.FileName + ": " + error);
                    if (evt == null)
                        break;
                    ids.Add(BuildEventId(evt));
                }
            }

            return new EventFileContent(file.LastEventTimeWritten, ids);
        }
    }
}
