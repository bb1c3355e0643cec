/*
 * Streams admin audit log events for one domain's repository, lazily, to the caller. Each public
 * reader creates a lock for DomainName through ResourceLockFactory and holds its read side. It
 * then picks files by event time, by time written, or from an explicit list, and reads them
 * through ReadEvents. ReadEvents converts a path into an event file and drops records not marked
 * as succeeded. It stamps each remaining event with the file's TimeWritten and fills an empty
 * ObjectModified from the cmdlet parameters. Because these readers are iterators, the lock is only
 * taken once enumeration starts.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Ellavan.ADA.AuditCoreHelpers;
using Ellavan.ADA.Common.EventFileEngine;
using static Ellavan.ADA.Common.Exchange2010.AALResult;
using Ellavan.Common.Services;
using Ellavan.Common.Services.Threading;

namespace Ellavan.ADA.Common.AAL
{
    /// <summary>
    /// A class for processing AAL events
    /// </summary>
    /// <example>
    /// <code language="cs">
    /// AALEventManager eventManager = new AALEventManager();
    /// IEnumerable&lt;_Event&gt; events = eventManager.GetAdminAuditLogEvents(startTime, endTime);
    /// </code>
    /// </example>
    public class AALEventManager : AALRepositoryManager
    {
        public AALEventManager(string domainName, string repositoryBaseDirectory)
            : base(domainName, repositoryBaseDirectory)
        {
        }

        /// <summary>
        /// As an iterator, nothing here runs until the first MoveNext. The lock is entered then and
        /// released by the finally blocks when enumeration completes or the enumerator is disposed,
        /// so enumerate with foreach or dispose the enumerator.
        /// </summary>
        public IEnumerable<_Event> GetAdminAuditLogEvents(DateTime @from, DateTime to)
        {
            var exLock = ResourceLockFactory.CreateLock(DomainName);
            try
            {
                Trace.TraceInformation("Acquiring processing lock...");
                exLock.EnterReadLock();
                try
                {
                    // The read lock stays held for the whole enumeration, including any time the
                    // caller spends between items.
                    foreach (var aalEvent in GetAdminAuditLogEventsInternal(from, to))
                    {
                        yield return aalEvent;
                    }
                }
                finally
                {
                    exLock.ExitReadLock();
                }
            }
            finally
            {
                exLock?.Dispose();
            }
        }

        private IEnumerable<_Event> GetAdminAuditLogEventsInternal(DateTime @from, DateTime to)
        {
            foreach (var fileName in GetFilesByEventTime(from, to))
            {
                foreach (var aalEvent in ReadEvents(fileName))
                {
                    // The files chosen by event time can still hold events outside the range, so
                    // each event is filtered here. The start is exclusive and the end inclusive:
                    // for 10:00 to 11:00, an event at 10:00 is skipped and one at 11:00 is kept.
                    if (aalEvent.RunDate > from && aalEvent.RunDate <= to)
                    {
                        yield return aalEvent;
                    }
                    else
                    {
                        TraceHelper.TraceVerbose("Skipping out of time range event");
                    }
                }
            }
        }

        /// <summary>
        /// Gets events from AAL archive using TimeWritten property to filter events
        /// </summary>
        /// <param name="from">Start time.</param>
        /// <param name="to">End time.</param>
        /// <param name="strict">Passed on to the file selection by TimeWritten.</param>
        public IEnumerable<_Event> GetAdminAuditLogEventsByTimeWritten(DateTime from, DateTime to, bool strict = true)
        {
            // Uses the same lock pattern as GetAdminAuditLogEvents, so the lock is only held while
            // the result is being enumerated.
            var exLock = ResourceLockFactory.CreateLock(DomainName);
            try
            {
                Trace.TraceInformation("Acquiring processing lock...");
                exLock.EnterReadLock();
                try
                {
                    foreach (var aalEvent in GetAdminAuditLogEventsByTimeInternal(from, to, strict))
                    {
                        yield return aalEvent;
                    }
                }
                finally
                {
                    exLock.ExitReadLock();
                }
            }
            finally
            {
                exLock?.Dispose();
            }
        }


        /// <summary>
        /// Unlike the event-time path, no per-event time check is done here; every event in each
        /// selected file is returned.
        /// </summary>
        private IEnumerable<_Event> GetAdminAuditLogEventsByTimeInternal(DateTime from, DateTime to, bool strict)
        {
            foreach (var fileName in GetFilesByTimeWritten(from, to, strict))
            {
                foreach (var aalEvent in ReadEvents(fileName))
                {
                    yield return aalEvent;
                }
            }
        }


        /// <summary>
        /// Gets AAL events from the given files. Since TimeWritten of the file is not used in this command - all listed files are checked. It may be slow!
        /// </summary>
        /// <param name="files">List of files.</param>
        /// <returns>List of events</returns>
        public IEnumerable<_Event> GetAalEventsFromFiles(List<string> files)
        {
            var exLock = ResourceLockFactory.CreateLock(DomainName);
            try
            {
                Trace.TraceInformation("Acquiring processing lock...");
                exLock.EnterReadLock();
                try
                {
                    // Files are read in list order with no time filtering, so an empty list yields
                    // no events.
                    foreach (var fileName in files)
                    {
                        foreach (var aalEvent in ReadEvents(fileName))
                        {
                            yield return aalEvent;
                        }
                    }
                }
                finally
                {
                    exLock.ExitReadLock();
                }
            }
            finally
            {
                exLock?.Dispose();
            }
        }

        /// <summary>
        /// The reader is disposed by the using block when enumeration ends or the enumerator is
        /// disposed.
        /// </summary>
        public static IEnumerable<_Event> ReadEvents(EllaVanEventFile file)
        {
            using (var fileStream = new AalResultReader(file.FullPath))
            {
                Trace.TraceInformation("Processing the file: {0}", file.FullPath);
                foreach (var aalEvent in fileStream.ReadEvents())
                {
                    TraceHelper.TraceVerbose("Read the event: {0} (ID {1})", aalEvent.Cmdlet, aalEvent.RunDateUTC);
                    // Only events whose Succeeded value equals TRUE, ignoring case, are kept.
                    // Values such as False are skipped.
                    if (!aalEvent.Succeeded.EqualsCaseInsensitive("TRUE")) continue;

                    // Keeps the value read from the file before ProcessEvent may replace
                    // ObjectModified.
                    aalEvent.ObjectModified_orig = aalEvent.ObjectModified;
                    // Every event carries the TimeWritten of the file it came from, not a time of
                    // its own.
                    aalEvent.TimeWritten = file.TimeWritten;
                    ProcessEvent(aalEvent);
                    yield return aalEvent;
                }
            }
        }

        /// <summary>
        /// This overload is not an iterator, so the conversion runs as soon as it is called. A null
        /// result from the converter gives an empty list.
        /// </summary>
        public static IEnumerable<_Event> ReadEvents(string file)
        {
            var converter = new AALFileConverter();
            var logsFile = converter.ConvertToEllaVanFile(file);

            if (logsFile == null)
            {
                return new List<_Event>();
            }

            return ReadEvents(logsFile);
        }

        private static void ProcessEvent(_Event aalEvent)
        {
            // Parameters are only consulted when ObjectModified is empty. A dn parameter wins at
            // once; otherwise the last identity or filename seen is used. For example, Identity=a
            // then FileName=b gives b, and Identity=a, DN=c, FileName=b gives c.
            if (aalEvent.ObjectModified.Length == 0)
            {
                _Event._CmdletParameters._Parameter parameter = null;
                foreach (var param in aalEvent.CmdletParameters.Parameters)
                {
                    if (param.Name.ToLower() == "dn")
                    {
                        parameter = param;
                        break;
                    }

                    if (param.Name.ToLower() == "identity")
                    {
                        parameter = param;
                    }
                    else if (param.Name.ToLower() == "filename")
                    {
                        parameter = param;
                    }
                }

                // When none of these parameters is present, ObjectModified stays empty.
                if (parameter != null)
                {
                    aalEvent.ObjectModified = parameter.Value;
                }
            }
        }
    }
}
