/*
 * Turns one PowerShell result object that describes a mailbox audit entry into a
 * MailboxAuditLogEvent. Convert first sets ObjectType from GetItemType, which looks only for a
 * non-empty FolderPathName. It then gets Operation by handing the text of the Operation property
 * to MailboxAuditLogOperationParser. Next it walks every property of the object once, matching
 * names case-insensitively against a fixed set, and copies each non-null value into the matching
 * field or into the Folder, DestinationFolder, Mailbox or DestinationMailbox sub-objects.
 * Properties with other names are ignored, and a field whose property is missing or null keeps
 * whatever value the new event starts with.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Management.Automation;

using Ellavan.Common;

namespace Ellavan.ADA.ExchangeServer.MailboxAuditLog
{
    public static class MailboxAuditLogEventConverter
    {
        /// <summary>
        /// No conversion here is guarded. Convert throws, and the partly filled event is lost, if a
        /// boolean property's text is not "True" or "False" in any case, if a GUID property's text
        /// is in a format Guid cannot parse, or if a LastAccessed value is not a DateTime.
        /// </summary>
        public static MailboxAuditLogEvent Convert(PSObject obj)
		{
			MailboxAuditLogEvent logEvent = new MailboxAuditLogEvent
            {
                ObjectType = GetItemType(obj),
            };
            // ObjectType is set first because its value is passed to GetEventType. The Operation
            // property must exist and be non-null, or GetEventType dereferences null and throws.
            logEvent.Operation = GetEventType(obj, logEvent.ObjectType);
            // Properties are visited in the object's own order, so when two property names write
            // the same field, the one met later wins.
            foreach (PSPropertyInfo psPropertyInfo in obj.Properties)
			{
				// A null value is skipped before any name test, so none of the ToString calls
				// below ever runs on null.
				if(psPropertyInfo.Value==null) continue;
                if (psPropertyInfo.Name.Equals("ItemSubject", StringComparison.OrdinalIgnoreCase))
                {
                    logEvent.ItemSubject = psPropertyInfo.Value.ToString();
                }
                else if (psPropertyInfo.Name.Equals("ClientIPAddress", StringComparison.OrdinalIgnoreCase))
                {
                    logEvent.ClientIPAddress = psPropertyInfo.Value.ToString();
                }
                else if (psPropertyInfo.Name.Equals("ClientInfoString", StringComparison.OrdinalIgnoreCase))
                {
                    logEvent.ClientInfoString = psPropertyInfo.Value.ToString();
                }
                else if (psPropertyInfo.Name.Equals("ClientMachineName", StringComparison.OrdinalIgnoreCase))
                {
                    logEvent.ClientMachineName = psPropertyInfo.Value.ToString();
                }
                else if (psPropertyInfo.Name.Equals("ClientProcessName", StringComparison.OrdinalIgnoreCase))
                {
                    logEvent.ClientProcessName = psPropertyInfo.Value.ToString();
                }
                else if (psPropertyInfo.Name.Equals("ClientVersion", StringComparison.OrdinalIgnoreCase))
                {
                    logEvent.ClientVersion = psPropertyInfo.Value.ToString();
                }
                else if (psPropertyInfo.Name.Equals("CrossMailboxOperation", StringComparison.OrdinalIgnoreCase))
                {
                    // System.Convert is named in full because, inside this class, the simple name
                    // Convert would resolve to the class's own Convert method.
                    logEvent.CrossMailboxOperation = System.Convert.ToBoolean(psPropertyInfo.Value.ToString());
                }
                else if (psPropertyInfo.Name.Equals("DestFolderId", StringComparison.OrdinalIgnoreCase))
                {
                    logEvent.DestinationFolder.Id = psPropertyInfo.Value.ToString();
                }
                else if (psPropertyInfo.Name.Equals("DestFolderPathName", StringComparison.OrdinalIgnoreCase))
                {
                    logEvent.DestinationFolder.PathName = psPropertyInfo.Value.ToString();
                }
                else if (psPropertyInfo.Name.Equals("DestMailboxGuid", StringComparison.OrdinalIgnoreCase))
                {
                    // The value goes through its text, so it may arrive either as a Guid or as a
                    // string. The text must be in a format the Guid constructor accepts, such as
                    // 32 hex digits with or without hyphens or braces, or a FormatException is
                    // thrown.
                    logEvent.DestinationMailbox.Id = new Guid(psPropertyInfo.Value.ToString());
                }
                else if (psPropertyInfo.Name.Equals("DestMailboxOwnerMasterAccountSid", StringComparison.OrdinalIgnoreCase))
                {
                    logEvent.DestinationMailbox.OwnerSid = psPropertyInfo.Value.ToString();
                }
                else if (psPropertyInfo.Name.Equals("DestMailboxOwnerUPN", StringComparison.OrdinalIgnoreCase))
                {
                    logEvent.DestinationMailbox.OwnerUpn = psPropertyInfo.Value.ToString();
                }
                else if (psPropertyInfo.Name.Equals("DirtyProperties", StringComparison.OrdinalIgnoreCase))
                {
                    logEvent.DirtyProperties = psPropertyInfo.Value.ToString();
                }
                else if (psPropertyInfo.Name.Equals("ExternalAccess", StringComparison.OrdinalIgnoreCase))
                {
                    logEvent.ExternalAccess = System.Convert.ToBoolean(psPropertyInfo.Value.ToString());
                }
                else if (psPropertyInfo.Name.Equals("FolderId", StringComparison.OrdinalIgnoreCase))
                {
                    logEvent.Folder.Id = psPropertyInfo.Value.ToString();
                }
                else if (psPropertyInfo.Name.Equals("FolderPathName", StringComparison.OrdinalIgnoreCase))
                {
                    logEvent.Folder.PathName = psPropertyInfo.Value.ToString();
                }
                else if (psPropertyInfo.Name.Equals("Identity", StringComparison.OrdinalIgnoreCase))
                {
                    logEvent.Identity = psPropertyInfo.Value.ToString();
                }
                else if (psPropertyInfo.Name.Equals("InternalLogonType", StringComparison.OrdinalIgnoreCase))
                {
                    logEvent.InternalLogonType = psPropertyInfo.Value.ToString();
                }
                else if (psPropertyInfo.Name.Equals("LastAccessed", StringComparison.OrdinalIgnoreCase))
                {

                    // This is a direct cast, not a parse: the value must already be a boxed
                    // DateTime.
                    logEvent.LastAccessed = (DateTime)psPropertyInfo.Value;
                    DateTime dtLocalUtc = logEvent.LastAccessed;
                    // ToLocalTime leaves a Local-kind value unchanged and treats Utc and
                    // Unspecified values as UTC. For example, 10:00 Unspecified on a host at UTC+2
                    // becomes 12:00 Local.
                    logEvent.LastAccessed = dtLocalUtc.ToLocalTime();
                }
                else if (psPropertyInfo.Name.Equals("LogonType", StringComparison.OrdinalIgnoreCase))
                {
                    logEvent.LogonType = psPropertyInfo.Value.ToString();
                }
                else if (psPropertyInfo.Name.Equals("LogonUserDisplayName", StringComparison.OrdinalIgnoreCase))
                {
                    logEvent.LogonUserDisplayName = psPropertyInfo.Value.ToString();
                }
                else if (psPropertyInfo.Name.Equals("MailboxOwnerMasterAccountSid", StringComparison.OrdinalIgnoreCase))
                {
                    // The owner SID from this property goes into Mailbox.OwnerSid.
                    logEvent.Mailbox.OwnerSid = psPropertyInfo.Value.ToString();
                }
                else if (psPropertyInfo.Name.Equals("MailboxGuid", StringComparison.OrdinalIgnoreCase))
                {
                    // The same GUID format rule as the destination mailbox applies here.
                    logEvent.Mailbox.Id = new Guid(psPropertyInfo.Value.ToString());
                }
                else if (psPropertyInfo.Name.Equals(StringResolver.ResolveString(-1021086774), StringComparison.OrdinalIgnoreCase))
                {
                    // This name is resolved at runtime and writes the same Mailbox.OwnerSid as the
                    // MailboxOwnerMasterAccountSid branch. If both properties are present, the one
                    // later in property order sets the value.
                    logEvent.Mailbox.OwnerSid = psPropertyInfo.Value.ToString();
                }
                else if (psPropertyInfo.Name.Equals("MailboxOwnerUPN", StringComparison.OrdinalIgnoreCase))
                {
                    logEvent.Mailbox.OwnerUpn = psPropertyInfo.Value.ToString();
                }
                else if (psPropertyInfo.Name.Equals("MailboxResolvedOwnerName", StringComparison.OrdinalIgnoreCase))
                {
                    logEvent.Mailbox.ResolvedOwnerName = psPropertyInfo.Value.ToString();
                }
                else if (psPropertyInfo.Name.Equals("OperationResult", StringComparison.OrdinalIgnoreCase))
                {
                    logEvent.OperationResult = psPropertyInfo.Value.ToString();
                }
                else if (psPropertyInfo.Name.Equals("OriginatingServer", StringComparison.OrdinalIgnoreCase))
                {
                    logEvent.OriginatingServer = psPropertyInfo.Value.ToString();
                }
            }
			// Each call returns a newly built event; nothing is cached or shared between calls.
			return logEvent;
        }

        /// <summary>
        /// MailboxItem is always set; the Folder flag is added when FolderPathName is present and
        /// non-empty, giving MailboxItem | Folder.
        /// </summary>
        static MailboxItemType GetItemType(PSObject obj)
        {
            MailboxItemType objectType = MailboxItemType.MailboxItem;

            // The indexer yields null for a property the object does not have, which the next line
            // checks before reading Value.
            PSPropertyInfo typeProperty = obj.Properties["FolderPathName"];
            object typeObj = typeProperty == null ? null : typeProperty.Value;

            if (typeObj != null && typeObj.ToString().Length > 0)
            {
                // Folder is OR-ed onto MailboxItem instead of replacing it, so the MailboxItem
                // bits stay set for folder events.
                objectType |= MailboxItemType.Folder;
            }

            return objectType;
        }

        static MailboxAuditLogEvent.EventType GetEventType(PSObject obj, MailboxItemType itemType)
        {
            // Only the Operation text decides the result; an unknown name falls back inside the
            // parser instead of failing.
            return MailboxAuditLogOperationParser.GetNombaEventType(obj.Properties["Operation"].Value.ToString());
        }
    }
}
