/*
 * Turns one mailbox audit event into one or more text records written to a caller's stream. Write
 * picks a formatter from the event's operation. Move, copy and delete events emit one line per
 * source folder and one per source item. Every line starts with a shared header from WriteCommon,
 * followed by a section tag and '#'-delimited fields. The header uses two static values: a server
 * FQDN that the caller sets through ExchangeServerFqdn, and a local domain name that is worked out
 * on first use and then cached for all instances.
 */
using System;
using System.Globalization;
using System.Net;
using System.Net.NetworkInformation;
using System.IO;
using System.Diagnostics;
using System.Web;
using Ellavan.Common.Services.IO;
using EllaVanLib;
using EllaVanLib.NOMBA;
using AD_Utils = EllaVanLib.AD_Utils;
using NOMBA.Repository;
using Ellavan.NOMBA.ExchangeWorker;

namespace Ellavan.NOMBA
{
    class MailboxAuditLogEventWriter
    {
        /// <summary>
        /// Written into the second ".DC=" segment of every header; it stays empty unless the caller
        /// sets ExchangeServerFqdn before writing.
        /// </summary>
        static string exchangeServerFqdn = string.Empty;
        /// <summary>
        /// An empty value means "not computed yet", so an empty result from the lookup is retried
        /// on the next header.
        /// </summary>
        static string exchangeDomainName = string.Empty;
        public static string ExchangeServerFqdn
        {
            get { return exchangeServerFqdn; }
            set { exchangeServerFqdn = value; }
        }

        /// <summary>
        /// Null or empty subjects are returned as they are, and StreamWriter.Write then emits
        /// nothing for them.
        /// </summary>
        internal static string EscapeSubj(string originalValue)
        {
            if (string.IsNullOrEmpty(originalValue))
            {
                return originalValue;
            }
            return AD_Utils.EscapeString(originalValue);
        }

        /// <summary>
        /// Paths pass through the same escaping twice, while subjects get it once, so path fields
        /// in the output are double-escaped.
        /// </summary>
        internal static string EscapePath(string originalValue)
        {
            if (string.IsNullOrEmpty(originalValue))
            {
                return originalValue;
            }
            return AD_Utils.EscapeString(AD_Utils.EscapeString(originalValue));
        }

        /// <summary>
        /// Operations not matched below produce no output. Move and copy events write folder lines
        /// before item lines, while delete events write item lines first. Empty source collections
        /// add no lines at all.
        /// </summary>
        internal void Write(Stream stream, MailboxAuditLogEvent e)
        {
            using (StreamWriter streamWriter = GetStreamWriter(stream))
            {
                if (e.Operation == ChangeType.FolderCreate ||
                    e.Operation == ChangeType.FolderModify)
                {
                    WriteFolderAccessed(streamWriter, e);
                }
                else if (e.Operation == ChangeType.FolderDelete)
                {
                    WriteFolderDelete(streamWriter, e);
                }
                else if (e.Operation == ChangeType.MessageCreate)
                {
                    WriteMessageCreate(streamWriter, e);
                }
                else if (e.Operation == ChangeType.MessageUpdate || e.Operation == ChangeType.MessageAccess)
                {
                    WriteItemUpdateOrAccess(streamWriter, e);
                }
                else if (e.Operation == ChangeType.MessageMove || e.Operation == ChangeType.MessageMoveToDeletedItems || e.Operation == ChangeType.MessageCopy)
                {
                    foreach (var folder in e.SourceFolders)
                    {
                        WriteOperationBetweenFolders(streamWriter, e, folder.PathName);
                    }

                    foreach (var item in e.SourceItems)
                    {
                        WriteOperationBetweenItems(streamWriter, e, item.SourceItemSubject, item.SourceItemFolderPathName);
                    }
                }
                else if (e.Operation == ChangeType.MessageSoftDelete || e.Operation == ChangeType.MessageHardDelete)
                {
                    foreach (var item in e.SourceItems)
                    {
                        WriteDeleteCopyItems(streamWriter, e, item.SourceItemSubject, item.SourceItemFolderPathName);
                    }

                    foreach (var folder in e.SourceFolders)
                    {
                        WriteDeleteCopyFolders(streamWriter, e, folder.PathName);
                    }
                }
            }
        }

        /// <summary>
        /// Disposing this writer at the end of Write flushes its buffer and disposes the wrapper
        /// rather than the caller's stream directly.
        /// </summary>
        static StreamWriter GetStreamWriter(Stream stream)
        {
            return new StreamWriter(new NonDisposableStreamWrapper(stream));
        }

        /// <summary>
        /// The timestamp is the current UTC time when the record is written, not the event time,
        /// and it appears both as text and as TimeToDWORD's value. The header ends with '#', and
        /// each section tag also starts with '#', so the two '#' characters end up adjacent. The
        /// mailbox Id is written here in its default string form, but in braces form ("B") in the
        /// operation details.
        /// </summary>
        static void WriteCommon(StreamWriter sw, MailboxAuditLogEvent e)
        {
            DateTime now = DateTime.UtcNow;
            string opLine = String.Format(
                "NOMBARECORD-V2#{0}#{1}#.DC={2}.DC={3}#{4}#{5}+{6}#",
                now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), NombaRepositoryHelper.TimeToDWORD(now), GetExchangeDomainName(), ExchangeServerFqdn, e.Identity, e.OriginatingServer, e.Mailbox.Id.ToString()
                );
            sw.Write(opLine);
        }
        
        private static string GetExchangeDomainName()
        {
            if (string.IsNullOrEmpty(exchangeDomainName))
            {
                exchangeDomainName = GetExchangeDomainNameImplementation();
            }
            return exchangeDomainName;
        }

        /// <summary>
        /// This starts from the IP host name, then prefers Dns.GetHostName with the domain
        /// appended. For example, "mx01" with domain "corp.local" becomes "mx01.corp.local". If the
        /// lookup throws, the error is traced and the bare IP host name is used.
        /// </summary>
        private static string GetExchangeDomainNameImplementation()
        {
            IPGlobalProperties ipProps = IPGlobalProperties.GetIPGlobalProperties();
            string domainName = ipProps.DomainName;
            string result = ipProps.HostName;
            try
            {
                string hostname = Dns.GetHostName();
                // The case-insensitive suffix check stops the domain being appended twice, and an
                // empty domain leaves the host name alone.
                if (!string.IsNullOrEmpty(domainName) && !hostname.ToLower().EndsWith(domainName.ToLower()))
                {
                    hostname += "." + domainName;
                }
                result = hostname;
            }
            catch (Exception ex)
            {
                Trace.TraceError("Unable to retrieve real Exchange DomainName:\r\n{0}", ex);
            }
            return result;
        }

        /// <summary>
        /// This keeps the event's own action and folder, and writes no space before the UPN field,
        /// unlike the item formatters.
        /// </summary>
        static void WriteFolderAccessed(StreamWriter sw, MailboxAuditLogEvent e)
        {
            WriteCommon(sw, e);
            sw.Write("#FOLDERACCESS ");
            WriteMailboxOperationDetails(sw, e);
            sw.Write("#SOURCEMAILBOXUPN=");
            sw.Write(HttpUtility.UrlEncode(e.Mailbox.OwnerUpn));
            sw.WriteLine();
        }

        /// <summary>
        /// Folder deletes are tagged ITEMACCESS and add the display name and access type. FROM, TO
        /// and CC are filled with the null placeholder.
        /// </summary>
        static void WriteFolderDelete(StreamWriter sw, MailboxAuditLogEvent e)
        {
            WriteCommon(sw, e);
            sw.Write("#ITEMACCESS ");
            WriteMailboxOperationDetails(sw, e);
            sw.Write("#SUBJECT#='");
            sw.Write(EscapeSubj(e.ItemSubject));
            sw.Write("' #ITEMID#=");
            // The ITEMID field is present but always empty.
            sw.Write(string.Empty);
            sw.Write(" #ITEMCATEGORY#='");
            sw.Write(GetObjectSubtype(e.ObjectType));
            sw.Write("' #FROM#='");
            sw.Write(Resources.NullString);
            sw.Write("' #TO#='");
            sw.Write(Resources.NullString);
            sw.Write("' #CC#='");
            sw.Write(Resources.NullString);
            sw.Write("' #SOURCEMAILBOXUPN=");
            sw.Write(HttpUtility.UrlEncode(e.Mailbox.OwnerUpn));
            sw.Write(" #SOURCEMAILBOXDISPLAYNAME=");
            sw.Write(HttpUtility.UrlEncode(e.Mailbox.ResolvedOwnerName));
            sw.Write(" #ACCESSTYPE='");
            sw.Write(e.OperationSendType);
            sw.Write("'");
            sw.WriteLine();
        }

        /// <summary>
        /// This produces exactly the same layout as WriteItemUpdateOrAccess.
        /// </summary>
        static void WriteMessageCreate(StreamWriter sw, MailboxAuditLogEvent e)
        {
            WriteCommon(sw, e);
            sw.Write("#ITEMACCESS ");
            WriteMailboxOperationDetails(sw, e);
            WriteItemDetails(sw, e);
            sw.Write(" #SOURCEMAILBOXUPN=");
            sw.Write(HttpUtility.UrlEncode(e.Mailbox.OwnerUpn));
            sw.WriteLine();
        }

        static void WriteItemUpdateOrAccess(StreamWriter sw, MailboxAuditLogEvent e)
        {
            WriteCommon(sw, e);
            sw.Write("#ITEMACCESS ");
            WriteMailboxOperationDetails(sw, e);
            WriteItemDetails(sw, e);
            sw.Write(" #SOURCEMAILBOXUPN=");
            sw.Write(HttpUtility.UrlEncode(e.Mailbox.OwnerUpn));
            sw.WriteLine();
        }

        /// <summary>
        /// ACTION is fixed to MessageHardDelete even for soft deletes. The first FOLDERPATH is the
        /// source folder, and WriteFolder then adds a second FOLDERPATH taken from the event's
        /// folder.
        /// </summary>
        static void WriteDeleteCopyFolders(StreamWriter sw, MailboxAuditLogEvent e, string folderPathName)
        {
            WriteCommon(sw, e);
            sw.Write("#FOLDERACCESS ");
            WriteMailboxOperationDetails(sw, e, ChangeType.MessageHardDelete, folderPathName);
            WriteFolder(sw, e, e.Folder.PathName);
            sw.Write(" #SOURCEMAILBOXUPN=");
            sw.Write(HttpUtility.UrlEncode(e.Mailbox.OwnerUpn));
            sw.WriteLine();
        }

        /// <summary>
        /// ACTION is fixed to MessageMove for moves, copies and moves to Deleted Items alike, and
        /// no item fields are written.
        /// </summary>
        static void WriteOperationBetweenFolders(StreamWriter sw, MailboxAuditLogEvent e, string folderPathName)
        {
            WriteCommon(sw, e);
            sw.Write("#FOLDERACCESS ");
            WriteMailboxOperationDetails(sw, e, ChangeType.MessageMove, folderPathName);
            sw.Write("#SOURCEMAILBOXUPN=");
            sw.Write(HttpUtility.UrlEncode(e.Mailbox.OwnerUpn));
            sw.WriteLine();
        }

        /// <summary>
        /// ACTION is fixed to MessageMoveToDeletedItems for every source item line, whatever the
        /// event's real operation.
        /// </summary>
        static void WriteOperationBetweenItems(StreamWriter sw, MailboxAuditLogEvent e, string subject, string folderPathName)
        {
            WriteCommon(sw, e);
            sw.Write("#ITEMACCESS ");
            WriteMailboxOperationDetails(sw, e, ChangeType.MessageMoveToDeletedItems, folderPathName);
            WriteItemDetails(sw, e, subject);
            sw.Write(" #SOURCEMAILBOXUPN=");
            sw.Write(HttpUtility.UrlEncode(e.Mailbox.OwnerUpn));
            sw.WriteLine();
        }

        /// <summary>
        /// DestinationFolder must be set, because its PathName is read for every call.
        /// </summary>
        static void WriteFolder(StreamWriter sw, MailboxAuditLogEvent e, string folderPathName)
        {
            sw.Write(" #OPERATIONTYPE#=");
            sw.Write(GetObjectType(e.OperationSingularType));
            sw.Write(" #FOLDERPATH#=");
            sw.Write(EscapePath(folderPathName));
            sw.Write(" #DESTFOLDERPATH#=");
            sw.Write(EscapePath(e.DestinationFolder.PathName));
        }
        /// <summary>
        /// A null subject, including a null source-item subject passed in, falls back to the
        /// event's own subject.
        /// </summary>
        static void WriteItemDetails(StreamWriter sw, MailboxAuditLogEvent e, string subject = null)
        {
            sw.Write(" #SUBJECT#='");
            sw.Write(EscapeSubj(subject == null ? e.ItemSubject : subject));
            sw.Write("' #ITEMCATEGORY#='");
            sw.Write(GetObjectSubtype(e.ObjectType));
            sw.Write("' #FROM#='");
            sw.Write(Resources.NullString);
            sw.Write("' #TO#='");
            sw.Write(Resources.NullString);
            sw.Write("' #CC#='");
            sw.Write(Resources.NullString);
            sw.Write("'");
        }
        /// <summary>
        /// ACTION is fixed to MessageSoftDelete, and the null path makes the details use the
        /// event's folder, while WriteFolder records the item's folder. Here SUBJECT and
        /// ITEMCATEGORY are unquoted, unlike in WriteItemDetails.
        /// </summary>
        static void WriteDeleteCopyItems(StreamWriter sw, MailboxAuditLogEvent e, string subject, string folderPathName)
        {
            WriteCommon(sw, e);
            sw.Write("#ITEMACCESS ");
            WriteMailboxOperationDetails(sw, e, ChangeType.MessageSoftDelete, null);
            WriteFolder(sw, e, folderPathName);
            sw.Write(" #SUBJECT#=");
            sw.Write(EscapeSubj(subject));
            sw.Write(" #ITEMCATEGORY#=");
            sw.Write(GetObjectSubtype(e.ObjectType));
            sw.Write(" #SOURCEMAILBOXUPN=");
            sw.Write(HttpUtility.UrlEncode(e.Mailbox.OwnerUpn));
            sw.WriteLine();
        }
        /// <summary>
        /// LastAccessed is treated as local time whatever its Kind. With a UTC+2 machine clock,
        /// 10:00 is written as 08:00.
        /// </summary>
        static void WriteMailboxOperationDetails(StreamWriter sw, MailboxAuditLogEvent e)
        {
            DateTime lastAccessed = DateTime.SpecifyKind(e.LastAccessed, DateTimeKind.Local).ToUniversalTime();
            sw.Write("#OPERATIONTIME#=");
            sw.Write(lastAccessed.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture));
            sw.Write(" #USERNAME#='");
            sw.Write(AD_Utils.EncodeString(e.LogonUserDisplayName));
            sw.Write("' #USERID#=");
            sw.Write(e.LogonUserSid);
            sw.Write(" #MAILBOXID#=");
            sw.Write(e.Mailbox.Id.ToString("B"));
            sw.Write(" #ISOWNER#=");
            // The bool is written as "True" or "False".
            sw.Write(e.LogonType.Equals("owner", StringComparison.OrdinalIgnoreCase));
            sw.Write(" #ASN#='");
            sw.Write(HttpUtility.UrlEncode(e.ClientIPAddress + Environment.NewLine + HttpUtility.UrlEncode(e.ClientInfoString)));
            sw.Write("'");
            sw.Write(" #ACTION#=");
            sw.Write(e.Operation);
            sw.Write(" #FOLDERPATH#=");
            sw.Write(EscapePath(e.Folder.PathName));
        }

        /// <summary>
        /// This is the same layout as the overload above, but the caller chooses ACTION, and a null
        /// folderPathName falls back to the event's folder.
        /// </summary>
        static void WriteMailboxOperationDetails(StreamWriter sw, MailboxAuditLogEvent e, ChangeType operation, string folderPathName)
        {
            DateTime lastAccessed = DateTime.SpecifyKind(e.LastAccessed, DateTimeKind.Local).ToUniversalTime();
            sw.Write("#OPERATIONTIME#=");
            sw.Write(lastAccessed.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture));
            sw.Write(" #USERNAME#='");
            sw.Write(AD_Utils.EncodeString(e.LogonUserDisplayName));
            sw.Write("' #USERID#=");
            sw.Write(e.LogonUserSid);
            sw.Write(" #MAILBOXID#=");
            sw.Write(e.Mailbox.Id.ToString("B"));
            sw.Write(" #ISOWNER#=");
            sw.Write(e.LogonType.Equals("owner", StringComparison.OrdinalIgnoreCase));
            sw.Write(" #ASN#='");
            sw.Write(HttpUtility.UrlEncode(e.ClientIPAddress + Environment.NewLine + HttpUtility.UrlEncode(e.ClientInfoString)));
            sw.Write("'");
            sw.Write(" #ACTION#=");
            sw.Write(operation);
            sw.Write(" #FOLDERPATH#=");
            sw.Write(EscapePath(folderPathName == null ? e.Folder.PathName : folderPathName));
        }

        /// <summary>
        /// Only Copy and Move get their own text; every other value writes the null placeholder.
        /// </summary>
        static string GetObjectType(OperationSingularType objectType)
        {
            switch (objectType) { 
                case OperationSingularType.Copy:
                    return Resources.CopyOperation;
                case OperationSingularType.Move:
                    return Resources.MoveOperation;
                default:
                    return Resources.NullString;
            }
        }

        /// <summary>
        /// The argument is ignored, so every record reports the IPM item category.
        /// </summary>
        static string GetObjectSubtype(MailboxItemType objectType)
        {
            return Resources.IPMMailboxItem;
        }
    }
}
