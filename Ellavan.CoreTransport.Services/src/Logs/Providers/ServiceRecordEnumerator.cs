/*
 * Reads service records from the log files of one directory and hands them out one at a time,
 * resuming after a position held in a cookie. The constructor does all the work. It keeps each
 * *.log file whose name parses as a timestamp not earlier than the cookie's From. It loads that
 * file's records, sorts them by file timestamp and queues them. MoveNext dequeues a record and
 * moves Cookie to that record's file timestamp and id, so a new enumerator built from the saved
 * Cookie continues after the last record returned.
 */
namespace Ellavan.CoreTransport.Services.Logs.Providers
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using Ellavan.Auditing.Services;
    using Ellavan.Auditing.Services.EllavanLogging;
    using Ellavan.CoreTransport.Services.Logs.Model;

    public class ServiceRecordEnumerator : IEnumerator<ServiceRecord>
    {
        public ServiceRecordEnumerator(string directory, ServiceRecordCookie cookie = null)
        {
            // Copies the caller's values into a new cookie, so SetCookie during enumeration never
            // changes the cookie that was passed in.
            this._Cookie = new ServiceRecordCookie();
            if (cookie != null)
            {
                this.Cookie.From = cookie.From;
                this.Cookie.ServiceRecordId = cookie.ServiceRecordId;
            }

            this.ProcessDirectory(directory);
        }

        private void ProcessDirectory(string directory)
        {
            var files = new List<KeyValuePair<DateTime, ServiceRecord>>();

            // A missing directory leaves the queue empty, so MoveNext returns false at once.
            if (Directory.Exists(directory))
            {
                foreach (var file in Directory.GetFiles(directory, "*.log"))
                {
                    if (DumpTimeFileManager.TryConvertTimestampToDateTime(
                            Path.GetFileNameWithoutExtension(file),
                            out var dtServiceLog))
                    {
                        // The test is inclusive, so the file holding the last returned record is
                        // read again; the id skip below then drops the records already returned
                        // from it.
                        if (dtServiceLog >= this.Cookie.From)
                        {
                            try
                            {
                                using (var serviceLogger = new ServiceLogger(file, false))
                                {
                                    foreach (var record in serviceLogger.GetRecords())
                                    {
                                        files.Add(new KeyValuePair<DateTime, ServiceRecord>(dtServiceLog, record));
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                // A file that fails is traced and skipped, but any records added
                                // from it before the failure stay in the list.
                                Trace.TraceError("Failed to process service log '{0}': {1}", file, e);
                            }
                        }
                    }
                }

                // Records are keyed by their file's timestamp, not their own. OrderBy is
                // stable, so records keep their read order within one file and across files
                // sharing a timestamp.
                files = files.OrderBy(p => p.Key).ToList();

                // Guid.Empty means no resume point, so every loaded record is queued.
                if (Cookie.ServiceRecordId != Guid.Empty)
                {
                    // FirstOrDefault yields a pair whose Key is DateTime.MinValue when no record
                    // matches. An unknown id therefore falls through and queues all records from
                    // From onward.
                    if (files.FirstOrDefault(x => x.Value.Id == Cookie.ServiceRecordId).Key != DateTime.MinValue)
                    {
                        // Skip(1) drops the matching record itself. Example: files T1 holding a, b
                        // and T2 holding c, with a cookie of From T1 and id b, queue only c.
                        foreach (var file in files.SkipWhile(x => x.Value.Id != Cookie.ServiceRecordId).Skip(1))
                        {
                            this._Queue.Enqueue(file);
                        }

                        // Returning here keeps the full enqueue below from adding the records a
                        // second time.
                        return;
                    }
                }

                foreach (var file in files)
                {
                    this._Queue.Enqueue(file);
                }
            }
        }

        public void Dispose()
        {
            // After Dispose the queue is empty, so MoveNext returns false.
            this._Queue.Clear();
        }

        Queue<KeyValuePair<DateTime, ServiceRecord>> _Queue = new Queue<KeyValuePair<DateTime, ServiceRecord>>();

        /// <summary>
        ///  This enumerator must be able to start at any arbitrary cursor on the stream,
        ///  so we cannot be sure we start at the beginning
        /// </summary>
        public bool MoveNext()
        {
            if (this._Queue.Count > 0)
            {
                var m = this._Queue.Dequeue();
                // The cookie is moved before Current is set. After a false MoveNext, both keep the
                // last returned record.
                this.SetCookie(m.Key, m.Value.Id);
                this.SetCurrent(m.Value);
                return true;
            }

            return false;
        }

        public void Reset()
        {
            // Records are dequeued as they are returned, so there is nothing left to rewind to.
            throw new NotSupportedException();
        }

        public ServiceRecordCookie Cookie
        {
            get { return this._Cookie; }
        }

        ServiceRecordCookie _Cookie;

        void SetCookie(DateTime timestamp, Guid eventId)
        {
            this.Cookie.ServiceRecordId = eventId;
            this.Cookie.From = timestamp;
        }

        public ServiceRecord Current
        {
            get { return this._Current; }
        }

        private void SetCurrent(ServiceRecord value)
        {
            this._Current = value;
        }

        ServiceRecord _Current = null;

        object IEnumerator.Current
        {
            get { return this.Current; }
        }
    }
}
