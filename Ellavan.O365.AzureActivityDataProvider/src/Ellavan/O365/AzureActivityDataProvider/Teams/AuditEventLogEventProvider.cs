/*
 * Lazily yields events of type T from every file the repository manager lists for a time range, in
 * the order they are listed, and afterwards records the latest LastEventTimeWritten among those
 * files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Ellavan.Common.Services;
using Ellavan.Common.Services.IO;
using Ellavan.O365.AzureAd;
using Ellavan.O365.AzureAd.ManagementApi;

namespace Ellavan.O365.AzureActivityDataProvider.Teams
{
    public class AuditEventLogEventProvider<T> where T : AuditLogEvent
    {
        readonly IEventFileRepositoryManager _repositoryManager;

        public AuditEventLogEventProvider(IEventFileRepositoryManager repositoryManager)
        {
            _repositoryManager = repositoryManager;
        }

        public IEnumerable<T> GetEvents(DateTime from, DateTime to)
        {
            var files = _repositoryManager.GetFiles(from, to);

            TraceHelper.TraceVerbose(string.Format("Reading event of type {0} from container {1}", typeof(T).Name, from) + Environment.NewLine + string.Join(Environment.NewLine, files.Select(m => $"{Path.GetFileName(m.FileName)} Created:{m.CreationTime} EventFrom:{m.LastEventTimeWritten}")));

            foreach (var eventFile in files)
            {
                var sourceBlobFileName = Path.Combine($@"{_repositoryManager}", eventFile.FileName);

                // Files absent at this path or shorter than 100 bytes are skipped; if the length
                // cannot be read, the empty catch lets the file be read anyway.
                if (!File.Exists(sourceBlobFileName))
                    continue;

                try
                {
                    var fileLength = new FileInfo(sourceBlobFileName).Length;
                    if (fileLength < 100)
                        continue;
                }
                catch { }

                using (var xmlReader = new XmlReader<T>(eventFile.FileName))
                {
                    var event_ = xmlReader.ReadEvent();

                    while (event_ != null)
                    {
                        yield return event_;

                        event_ = xmlReader.ReadEvent();
                    }
                }
            }

            // This runs only once the caller enumerates to the end; stopping early leaves
            // LastEventTimeWritten at its previous value, and an empty file list leaves it
            // unchanged too.
            if (files.Any())
            {
                LastEventTimeWritten = files.Max(_ => _.LastEventTimeWritten);

                TraceHelper.TraceDebug(string.Format("Got events up to {0}", LastEventTimeWritten));
            }
        }

        /// <summary>
        /// Stays at default DateTime until a full enumeration over at least one file completes.
        /// </summary>
        public DateTime LastEventTimeWritten { get; private set; }
    }
}
