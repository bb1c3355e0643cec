/*
 * Pulls admin audit log events through a PowerShell connection and stores them as chunk files in a
 * repository directory. CollectEvents builds an AdminAuditLogSearcher for a window that ends at
 * the current UTC time. It then pages through the responses, skips identities it has already seen,
 * and writes each new event through an EventFileWriter to one temp file. After every page,
 * BulkingData checks how many events were written since the last roll; once that exceeds the
 * capacity, it closes the writer and moves the temp file to a name built from the earliest and
 * latest run dates. Paging ends at the remembered anchor event or when no more data is reported,
 * and a forced roll in the finally block flushes the rest.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

using Ellavan.Common.Powershell;
using Ellavan.Common.Services;
using Ellavan.Common.Services.IO;

#endregion

namespace Ellavan.ADA.ExchangeServer.AdminAuditLog
{
    public class AdminAuditLogCollector
    {
        public const string SearchAdminAuditLogCmdlet = "Search-AdminAuditLog";

        private readonly string m_repository;
        private readonly IPowershellConnection m_connection;
        /// <summary>
        /// Run date of the last event handled by the previous collection; DateTime.MinValue means
        /// there is none, which selects a fixed two-day window and turns off the gap warning.
        /// </summary>
        private readonly DateTime m_eventTime;
        /// <summary>
        /// Identity of that anchor event; when null or empty, any event with the matching run date
        /// ends paging.
        /// </summary>
        private readonly string m_identity;
        
        /// <summary>
        /// Page size from the second request on; the first request asks for 100.
        /// </summary>
        private readonly int m_resultSize = 1500;
        /// <summary>
        /// Events written before the temp file is rolled into the repository; checked only once per
        /// page.
        /// </summary>
        private readonly int m_eventbulkCapacity = 20;

        public AdminAuditLogCollector(string repository, DateTime eventTime, string identity, IPowershellConnection connection)
        {
            this.m_repository = repository;
            this.m_connection = connection;
            m_eventTime = eventTime;
            m_identity = identity;
        }

        /// <summary>
        /// A capacity of zero or less is ignored and the default of 20 stays.
        /// </summary>
        public AdminAuditLogCollector(string repository, DateTime eventTime, string identity, IPowershellConnection connection, int eventbulkCapacity): this(repository, eventTime, identity, connection)
        {
            if (eventbulkCapacity > 0)
            {
                m_eventbulkCapacity = eventbulkCapacity;
            }
        }

        public void CollectEvents()
	    {
	        Trace.TraceInformation("Collecting admin audit log events...");
            
	        try
	        {
	            bool includePrevDayMessageEvents = m_eventTime == DateTime.MinValue;

                Trace.TraceInformation("Previous events date: {0}, show message for events before the previous one: {1}", m_eventTime, includePrevDayMessageEvents);
                Trace.TraceInformation("Last monitoring time of the previous day for retrieving data from [{0}] it February of the 2010 and errors for days slipped in time",m_identity);

                AdminAuditLogSearcher adminAuditLogQuery = null;

	            DateTime utcNow = DateTime.UtcNow;

	            if (includePrevDayMessageEvents)
	            {
	                // With no anchor, the window covers the two days up to the current UTC time.
	                adminAuditLogQuery = new AdminAuditLogSearcher(m_connection, utcNow.AddDays(-2), utcNow);
	            }
	            else
	            {
	                adminAuditLogQuery = new AdminAuditLogSearcher(m_connection, m_eventTime, utcNow);
	            }
                
                // The first page is kept small; later passes raise it to m_resultSize and may
                // double it further.
                adminAuditLogQuery.ResultSize = 100;
                
                if (!Directory.Exists(m_repository))
                    Directory.CreateDirectory(m_repository);
                string temp_audit_file_name = FileHelper.CreateTempFileName(m_repository);
	            EventFileWriter adminAuditLogWriter = new EventFileWriter(temp_audit_file_name);

	            // The bounds start inverted so the first written event sets both; while they still
	            // hold these sentinels, nothing has been written and no file is moved.
	            DateTime previousLogRunMinTime = DateTime.MaxValue;
	            DateTime previousLogRunMaxTime = DateTime.MinValue;
	            int count = 0;

	            try
	            {
	                int iterationIndex = 0;

	                bool moreData;

	                bool found_events_for_specific_date = false;

	                //
                    // hash for processed events
                    //
	                HashSet<string> processed_events = new HashSet<string>();

	                do
	                {
                        // BulkingData sets the writer to null after moving a file away, so a fresh
                        // writer is opened on the same temp name before the next page.
                        adminAuditLogWriter = adminAuditLogWriter ?? new EventFileWriter(temp_audit_file_name);
                        
	                    if (iterationIndex > 0 && adminAuditLogQuery.ResultSize < m_resultSize)
	                    {
	                        adminAuditLogQuery.ResultSize = m_resultSize;
	                    }

	                    AdminAuditLogResponse response = adminAuditLogQuery.GetEvents();
	                    IList<AdminAuditLogEvent> events = response.Events;
	                    moreData = response.MoreData;

                        // From the third request on, an empty page that still reports more data
                        // doubles the page size (1500, then 3000, then 6000) and retries; continue
                        // jumps to the while test with moreData already true and leaves
                        // iterationIndex unchanged.
                        if (iterationIndex > 1 && events.Count == 0 && response.MoreData)
                        {
                            adminAuditLogQuery.ResultSize = adminAuditLogQuery.ResultSize << 1;
                            Trace.TraceInformation("No events in response, result size increased to {0}", adminAuditLogQuery.ResultSize);
                            continue;
                        }

                        Trace.TraceInformation("Events in response count: {0}", events.Count);

	                    foreach (AdminAuditLogEvent adminAuditLogEvent in events)
	                    {
                            // Identities are tracked across all pages, so an event repeated in a
                            // later page is neither written nor counted again.
                            if (!processed_events.Contains(adminAuditLogEvent.Identity))
                            {
                                processed_events.Add(adminAuditLogEvent.Identity);

                                TraceHelper.TraceVerbose("Received event {0} {1}", adminAuditLogEvent.RunDate, adminAuditLogEvent.Identity);

                                // The anchor event itself is not written; reaching it ends paging
                                // after this page, and the events after it in the same page are
                                // skipped.
                                if (adminAuditLogEvent.RunDate == m_eventTime)
                                {
                                    if (string.IsNullOrEmpty(m_identity) || m_identity.Equals(adminAuditLogEvent.Identity, StringComparison.OrdinalIgnoreCase))
                                    {
                                        found_events_for_specific_date = true;
                                        moreData = false; // STOP
                                        break;
                                    }
                                }

                                // The bounds cover everything written in this call and are not
                                // reset after a roll, so each rolled file name starts at the first
                                // event of the run.
                                if (previousLogRunMinTime > adminAuditLogEvent.RunDate)
                                    previousLogRunMinTime = adminAuditLogEvent.RunDate;
                                if (previousLogRunMaxTime < adminAuditLogEvent.RunDate)
                                    previousLogRunMaxTime = adminAuditLogEvent.RunDate;

                                Trace.TraceInformation("Saving event and updating: [{0}] {1}", adminAuditLogEvent.RunDate, adminAuditLogEvent.Identity);

                                adminAuditLogWriter.Write(adminAuditLogEvent);
                                
                                count++;
                                
                            }
                        }

                        // The roll check runs once per page, so one file can exceed the capacity:
                        // with capacity 20, 19 earlier events plus a page of 1500 all land in one
                        // file.
                        count = BulkingData(count, this.m_eventbulkCapacity, ref adminAuditLogWriter,
                            temp_audit_file_name, previousLogRunMinTime, previousLogRunMaxTime);

	                    iterationIndex++;
	                }
	                while (moreData);

	                // The gap warning is written only when events were downloaded, an anchor was
	                // given, and the anchor was not found. Missed hours are the whole hours from
	                // the anchor to the earliest event: anchor 08:00 and earliest 13:30 give 5.
	                if (previousLogRunMinTime != DateTime.MaxValue &&
                        previousLogRunMaxTime != DateTime.MinValue && !includePrevDayMessageEvents && !found_events_for_specific_date)
	                {
                        //
                        // save information message
                        //

                        string infomsg = string.Format("Event log {2} lower bound ({1}) for downloaded events bigger then Previous monitoring time ({0}), missed {3} Hours",
                            this.m_eventTime, previousLogRunMinTime, this.m_connection.Server, (int)(previousLogRunMinTime- this.m_eventTime).TotalHours);
			            Trace.TraceWarning(infomsg);
                        if (adminAuditLogWriter == null)
                            adminAuditLogWriter = new EventFileWriter(temp_audit_file_name);

                        adminAuditLogWriter.Write(CreateInformationMessage(previousLogRunMinTime, infomsg));
	                }
                    
	            }
	            finally
	            {
	                // This also runs when paging throws. A cap of -1 makes any count of zero or
	                // more roll, so a file holding only the warning is moved out too.
	                if (File.Exists(temp_audit_file_name))
	                {
	                    BulkingData(count, -1, ref adminAuditLogWriter, temp_audit_file_name, previousLogRunMinTime,
                            previousLogRunMaxTime);
                            // Removes a temp file that was never moved because its bounds were
                            // still unset.
                            FileHelper.DeleteFileSafe(temp_audit_file_name);
	                }
            
	            }

	            Trace.TraceInformation("Collection of admin audit log events complete");
	        }
	        catch (Exception e)
	        {
	            Trace.TraceError("Collection of admin audit log events of [{0}] failed: {1}", this.m_connection.Server, e);
	            // Any failure, including one in the final roll, is rethrown with the original as
	            // inner exception, so the trace below runs only on success.
	            throw new AdminAuditLogException(string.Format(CmdletStrings.EWMSG_ADMINLOG_COLLECTION_FAILED_FORMAT, e.Message), e);
	        }
            Trace.TraceInformation("Collection of admin audit log events is complete successfully");
        }

        /// <summary>
        /// Returns the count to carry forward. The count is unchanged while count &lt;= cap;
        /// otherwise the method closes the writer, sets the caller's reference to null, moves the
        /// temp file to a name from AuditLogFileRepository.Format (bounds, current local time,
        /// server and .aa extension), and returns 0.
        /// </summary>
        private int BulkingData(int count, int cap, ref EventFileWriter adminAuditLogWriter, string temp_audit_file_name, DateTime previousLogRunMinTime, DateTime previousLogRunMaxTime)
        {
            DateTime now = DateTime.Now;
            if(count > cap)
            {
                adminAuditLogWriter.Dispose();
                adminAuditLogWriter = null;
                if (previousLogRunMinTime != DateTime.MaxValue && previousLogRunMaxTime != DateTime.MinValue )
                    File.Move(temp_audit_file_name,Path.Combine(this.m_repository, AuditLogFileRepository.Format(previousLogRunMinTime, previousLogRunMaxTime, now, this.m_connection.Server, AdminAuditLogRepositoryManager.Extension)));
                count = 0;
            }
            return count;
        }

        /// <summary>
        /// Builds a synthetic event with EventId 1 that carries a text note at the given time;
        /// RunDate values are already UTC, so ToUniversalTime leaves them unchanged, and the Z
        /// suffix is literal text.
        /// </summary>
        private static AdminAuditLogEvent CreateInformationMessage(DateTime rundate, string message)
        {
            var r = rundate.ToUniversalTime();
            AdminAuditLogEvent ev = new AdminAuditLogEvent() {EventId = 1, Info = message, RunDateUTC = r.ToString("yyyy-MM-ddTHH:mm:ssZ")};
            return ev;
        }
    }
}
