/*
 * Maps the operation name of a mailbox audit record to an event type. It compares the name
 * case-insensitively against a fixed list and returns on the first match. Several names share one
 * type, and any name not in the list is traced as a warning and still reported as a mailbox login.
 */
using System;

namespace Ellavan.ADA.ExchangeServer.MailboxAuditLog
{
    public static class MailboxAuditLogOperationParser
    {
        /// <summary>
        /// Mapping of mailbox audit events to event types
        /// </summary>
        public static MailboxAuditLogEvent.EventType GetNombaEventType(String operation)
        {
			// A null operation throws on this first comparison. Folder permission changes are
			// reported as a message update.
			if (operation.Equals("UpdateFolderPermissions", StringComparison.OrdinalIgnoreCase))
			{
				return MailboxAuditLogEvent.EventType.etMessageUpdate;
			}
            if (operation.Equals("Copy", StringComparison.OrdinalIgnoreCase))
            {
                return MailboxAuditLogEvent.EventType.etCopy;
            }
			// Moves into Deleted Items count as moves, not deletions.
			if (operation.Equals("Move", StringComparison.OrdinalIgnoreCase) ||
				operation.Equals("MoveToDeletedItems", StringComparison.OrdinalIgnoreCase))
			{
				return MailboxAuditLogEvent.EventType.etMove;
			}
			// Soft and hard deletes both become etDelete, so callers cannot tell them apart.
			if (operation.Equals("SoftDelete", StringComparison.OrdinalIgnoreCase) ||
				operation.Equals("HardDelete", StringComparison.OrdinalIgnoreCase))
			{
				return MailboxAuditLogEvent.EventType.etDelete;
			}
			if (operation.Equals("FolderBind", StringComparison.OrdinalIgnoreCase))
            {
                return MailboxAuditLogEvent.EventType.etFolderOpen;
            }
            if (operation.Equals("SendAs", StringComparison.OrdinalIgnoreCase))
            {
                return MailboxAuditLogEvent.EventType.etSendAs;
            }
			if (operation.Equals("SendOnBehalf", StringComparison.OrdinalIgnoreCase))
			{
				return MailboxAuditLogEvent.EventType.etSendOnBehalf;
			}
			// Subject or body changes map to etMessageUpdate, and MessageBind maps to
			// etMessageOpen.
			if (operation.Equals("ModifySubjectOrBody", StringComparison.OrdinalIgnoreCase))
			{
				return MailboxAuditLogEvent.EventType.etMessageUpdate;
			}
			if (operation.Equals("MessageBind", StringComparison.OrdinalIgnoreCase))
			{
				return MailboxAuditLogEvent.EventType.etMessageOpen;
			}
			if (operation.Equals("MailboxLogin", StringComparison.OrdinalIgnoreCase))
			{
				return MailboxAuditLogEvent.EventType.etMailboxLogin;
			}

            System.Diagnostics.Trace.TraceWarning("IMailboxAuditLogEventWatcher::WriteEvent: Unknown operation audit type - " + operation);
            // Because of this fallback, callers cannot tell an unknown operation from a real
            // MailboxLogin; only the trace warning keeps the original name.
            return MailboxAuditLogEvent.EventType.etMailboxLogin;
        }
    }
}
