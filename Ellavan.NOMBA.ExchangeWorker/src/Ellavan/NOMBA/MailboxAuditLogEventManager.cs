namespace Ellavan.NOMBA
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Management.Automation;

    /// <summary>
    /// Defines operations on a set of Tenant.MailboxAuditLogs entries
    /// </summary>
    internal class MailboxAuditLogEventManager
    {
        #region Private Data Members
        /// <summary>
        /// A static instance of the Writer class used to
        /// write out Tenant.MailboxAuditLogs entries
        /// </summary>
        private static readonly MailboxAuditLogEventWriter writer = new MailboxAuditLogEventWriter();
        #endregion


        #region Public Protocols
        /// <summary>
        /// Write out the given enumeration of MailboxAuditLogEvent
        /// entries to the given underlying stream.
        /// </summary>
        /// <param name="stream">
        /// An instance of the FileStream class, used to write
        /// raw MailboxAuditLogEvent entries to disk.
        /// </param>
        /// <param name="entries">
        /// An enumeration of MailboxAuditLogEvent entries that are to be
        /// written to the given underlying stream.
        /// </param>
        internal void Write(Stream stream, IEnumerable<MailboxAuditLogEvent> entries)
        {
            // Entries are written one by one, so one failed entry is logged and the rest are still
            // written.
            MailboxAuditLogEvent entry = null;
            Exception exception = null;
            foreach (var entry_ in entries)
            {
                entry = entry_;

                try
                {
                    writer.Write(stream, entry);
                }
                catch (Exception exc) 
                {
                    exception = exc;
                    // entry.ToString() runs inside the catch; if it throws, that exception leaves
                    // the method and the loop stops.
                    Trace.TraceError("Failed to write MailboxAuditLogEvent entry: " + entry.ToString() + Environment.NewLine + "Exception: " + exception.ToString());
                }
            }
        }

        internal void Write(Stream stream, IEnumerable<PSObject> entries)
        {
            PSObject entry = null;
            foreach (var entry_ in entries)
            {
                entry = entry_;
                try
                {
                    // Each PSObject is converted and then written; a failure in either step is
                    // caught and logged per entry.
                    this.Write(stream, entry);
                }
                catch (Exception exception)
                {
                    Trace.TraceError("Failed to write MailboxAuditLogEvent entry: " + entry.ToString() + Environment.NewLine + "Exception: " + exception.ToString());
                }
            }
        }

        internal void Write(Stream stream, PSObject entry)
        {
            // Conversion runs before any write, so an entry that cannot be converted writes
            // nothing to the stream.
            writer.Write(
                    stream,
                    MailboxAuditLogEventConverter.Convert(entry)
                );
        }
        #endregion
    }
}
