using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Ellavan.NOMBA.ExchangeWorker.MailboxAuditLogCollector;

namespace Ellavan.NOMBA.ExchangeWorker.EventWriter
{
    /// <summary>
    /// Writes the batches of EventQueue to the temporary snapshot file on a thread of its own, and
    /// keeps per mailbox the last written event, which Shutdown saves to the mailbox data file
    /// (CollectParams.mbxData) in the layout the next run reads as oldMbxData:
    /// container "CollectorParams\Mailboxes", section mailbox GUID, keys LastCollectedEventId and
    /// StartDate.
    /// </summary>
    internal sealed class AsyncEventsWriter
    {
        private const string MailboxesContainer = @"CollectorParams\Mailboxes";

        private readonly string filePath;
        private readonly MailboxAuditLogEventManager manager = new MailboxAuditLogEventManager();
        private readonly Dictionary<Guid, MailboxAuditLogEvent> lastEvents = new Dictionary<Guid, MailboxAuditLogEvent>();
        private readonly ManualResetEvent stop = new ManualResetEvent(false);
        private Thread thread;
        private CollectParams param;

        public AsyncEventsWriter(string filePath)
        {
            this.filePath = filePath;
        }

        public void Start(CollectParams param)
        {
            this.param = param;
            thread = new Thread(Run) { IsBackground = true, Name = "AsyncEventsWriter" };
            thread.Start();
        }

        /// <summary>
        /// Stops the thread once the batch in hand is written, then saves the mailbox data.
        /// </summary>
        public void Shutdown()
        {
            stop.Set();
            if (thread != null)
                thread.Join();

            if (param != null && !string.IsNullOrEmpty(param.mbxData))
            {
                var storage = new SimpleStorage();
                foreach (var pair in lastEvents)
                {
                    storage.AddData(MailboxesContainer, pair.Key.ToString(), "LastCollectedEventId", pair.Value.Identity);
                    storage.AddData(MailboxesContainer, pair.Key.ToString(), "StartDate", pair.Value.LastAccessed.ToString());
                }
                storage.SaveToXml(param.mbxData);
            }
        }

        private void Run()
        {
            using (var stream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.Read))
            {
                while (true)
                {
                    List<MailboxAuditLogEvent> events = EventQueue.Dequeue();
                    if (events == null)
                    {
                        // Nothing waits: stop when asked, else look again in a moment.
                        if (stop.WaitOne(200))
                            break;
                        continue;
                    }

                    manager.Write(stream, events);
                    stream.Flush();
                    Remember(events);
                }
            }
            Trace.TraceInformation("Events writer stopped");
        }

        private void Remember(List<MailboxAuditLogEvent> events)
        {
            foreach (var e in events)
            {
                if (e.Mailbox == null)
                    continue;
                MailboxAuditLogEvent last;
                if (!lastEvents.TryGetValue(e.Mailbox.Id, out last) || e.LastAccessed >= last.LastAccessed)
                    lastEvents[e.Mailbox.Id] = e;
            }
        }
    }
}
