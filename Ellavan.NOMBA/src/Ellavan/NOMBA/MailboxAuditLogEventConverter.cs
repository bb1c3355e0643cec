/*
 * Builds a MailboxAuditLogEvent from one PowerShell audit-log record. It first derives the object
 * type, change type, singular operation type and send type from the record's Operation and
 * source-item properties. It then copies each recognized non-null property onto the event,
 * matching names case-insensitively. The object type must be computed before the change type,
 * because convertOpType reads its flag bits. Every helper reads obj.Properties["Operation"].Value
 * directly, so each input must carry a non-null Operation property; unrecognized names are
 * ignored, and a repeated name overwrites the earlier value.
 */
namespace Ellavan.NOMBA
{
    using System;
    using System.Diagnostics;
    using System.Management.Automation;

    using Ellavan.ADA.Powershell.Helper.MailboxAuditLog;
    using EllaVanLib.NOMBA;

    public static class MailboxAuditLogEventConverter
    {
        public static MailboxAuditLogEvent Convert(PSObject obj)
        {
            var res = new MailboxAuditLogEvent();
            // ObjectType is assigned first because convertOpType on the next line takes it as
            // input; swapping the two lines would pass whatever ObjectType held before assignment.
            res.ObjectType = objectType(obj);
            res.Operation = convertOpType(obj, res.ObjectType);
            res.OperationSingularType = convertOperationTypeToSingular(obj);
            res.OperationSendType = convertSendOperationType(obj);
            foreach (var p in obj.Properties)
            {
                // Null values are skipped, so the matching event field keeps whatever value the
                // new event started with.
                if (p.Value == null) continue;
                if (p.Name.Equals("ItemSubject", StringComparison.OrdinalIgnoreCase))
                {
                    res.ItemSubject = p.Value.ToString();
                }
                else if (p.Name.Equals("ClientIPAddress", StringComparison.OrdinalIgnoreCase))
                {
                    res.ClientIPAddress = p.Value.ToString();
                }
                else if (p.Name.Equals("ClientInfoString", StringComparison.OrdinalIgnoreCase))
                {
                    res.ClientInfoString = p.Value.ToString();
                }
                else if (p.Name.Equals("ClientMachineName", StringComparison.OrdinalIgnoreCase))
                {
                    res.ClientMachineName = p.Value.ToString();
                }
                else if (p.Name.Equals("ClientProcessName", StringComparison.OrdinalIgnoreCase))
                {
                    res.ClientProcessName = p.Value.ToString();
                }
                else if (p.Name.Equals("ClientVersion", StringComparison.OrdinalIgnoreCase))
                {
                    res.ClientVersion = p.Value.ToString();
                }
                else if (p.Name.Equals("CrossMailboxOperation", StringComparison.OrdinalIgnoreCase))
                {
                    // Convert.ToBoolean on a string accepts only "True" or "False", in any letter
                    // case and with surrounding whitespace; other text, such as "1", throws
                    // FormatException and aborts the whole conversion.
                    res.CrossMailboxOperation = System.Convert.ToBoolean(p.Value.ToString());
                }
                else if (p.Name.Equals("DestFolderId", StringComparison.OrdinalIgnoreCase))
                {
                    // The nested Folder, DestinationFolder, Mailbox and DestinationMailbox objects
                    // are written through rather than replaced, so they must already be non-null
                    // on a fresh event, or these branches throw NullReferenceException.
                    res.DestinationFolder.Id = p.Value.ToString();
                }
                else if (p.Name.Equals("DestFolderPathName", StringComparison.OrdinalIgnoreCase))
                {
                    res.DestinationFolder.PathName = p.Value.ToString();
                }
                else if (p.Name.Equals("DestMailboxGuid", StringComparison.OrdinalIgnoreCase))
                {
                    // The value's text must parse as a Guid, e.g.
                    // "0f8fad5b-d9cb-469f-a165-70867728950e"; any other text throws
                    // FormatException.
                    res.DestinationMailbox.Id = new Guid(p.Value.ToString());
                }
                else if (p.Name.Equals("DestMailboxOwnerMasterAccountSid", StringComparison.OrdinalIgnoreCase))
                {
                    res.DestinationMailbox.OwnerSid = p.Value.ToString();
                }
                else if (p.Name.Equals("DestMailboxOwnerUpn", StringComparison.OrdinalIgnoreCase))
                {
                    res.DestinationMailbox.OwnerUpn = p.Value.ToString();
                }
                else if (p.Name.Equals("DirtyProperties", StringComparison.OrdinalIgnoreCase))
                {
                    res.DirtyProperties = p.Value.ToString();
                }
                else if (p.Name.Equals("ExternalAccess", StringComparison.OrdinalIgnoreCase))
                {
                    res.ExternalAccess = System.Convert.ToBoolean(p.Value.ToString());
                }
                else if (p.Name.Equals("FolderId", StringComparison.OrdinalIgnoreCase))
                {
                    res.Folder.Id = p.Value.ToString();
                }
                else if (p.Name.Equals("FolderPathName", StringComparison.OrdinalIgnoreCase))
                {
                    res.Folder.PathName = p.Value.ToString();
                }
                else if (p.Name.Equals("ItemInternetMessageId", StringComparison.OrdinalIgnoreCase))
                {
                    // The Internet message id, not a mailbox or item guid, becomes the event's
                    // Identity.
                    res.Identity = p.Value.ToString();
                }
                else if (p.Name.Equals("InternalLogonType", StringComparison.OrdinalIgnoreCase))
                {
                    res.InternalLogonType = p.Value.ToString();
                }
                else if (p.Name.Equals("LastAccessed", StringComparison.OrdinalIgnoreCase))
                {
                    // Unboxing requires the value to be a boxed DateTime; any other type,
                    // including a string, throws InvalidCastException. ToLocalTime treats Utc and
                    // Unspecified kinds as UTC and shifts them to the machine's zone, while a
                    // Local value comes back unchanged.
                    res.LastAccessed = (DateTime)p.Value;
                    res.LastAccessed = res.LastAccessed.ToLocalTime();
                }
                else if (p.Name.Equals("LogonType", StringComparison.OrdinalIgnoreCase))
                {
                    res.LogonType = p.Value.ToString();
                }
                else if (p.Name.Equals("LogonUserDisplayName", StringComparison.OrdinalIgnoreCase))
                {
                    res.LogonUserDisplayName = p.Value.ToString();
                }
                else if (p.Name.Equals("MailboxGuid", StringComparison.OrdinalIgnoreCase))
                {
                    res.Mailbox.Id = new Guid(p.Value.ToString());
                }
                else if (p.Name.Equals("MailboxOwnerMasterAccountSid", StringComparison.OrdinalIgnoreCase))
                {
                    res.Mailbox.OwnerSid = p.Value.ToString();
                }
                else if (p.Name.Equals("MailboxOwnerUpn", StringComparison.OrdinalIgnoreCase))
                {
                    res.Mailbox.OwnerUpn = p.Value.ToString();
                }
                else if (p.Name.Equals("MailboxResolvedOwnerName", StringComparison.OrdinalIgnoreCase))
                {
                    res.Mailbox.ResolvedOwnerName = p.Value.ToString();
                }
                else if (p.Name.Equals("OperationResult", StringComparison.OrdinalIgnoreCase))
                {
                    res.OperationResult = p.Value.ToString();
                }
                else if (p.Name.Equals("OriginatingServer", StringComparison.OrdinalIgnoreCase))
                {
                    res.OriginatingServer = p.Value.ToString();
                }
                else if (p.Name.Equals("SourceItemSubjectsList", StringComparison.OrdinalIgnoreCase))
                {
                    // The subject list is used only by objectType, which turns a non-empty value
                    // into the Folder flag; it is not copied onto the event.
                    continue;
                }
            }
            return res;
        }

        private static OperationSingularType convertOperationTypeToSingular(PSObject obj)
        {
            // Copy maps to Copy, and both Move and MoveToDeletedItems map to Move; every other
            // operation, such as Create or SendAs, gives NotDefined.
            var operationType = obj.Properties["Operation"].Value.ToString();
            if (operationType.Equals("Copy", StringComparison.OrdinalIgnoreCase))
                return OperationSingularType.Copy;
            else if (operationType.Equals("Move", StringComparison.OrdinalIgnoreCase)
                     || operationType.Equals("MoveToDeletedItems", StringComparison.OrdinalIgnoreCase))
                return OperationSingularType.Move;
            return OperationSingularType.NotDefined;
        }

        private static MailSendType convertSendOperationType(PSObject obj)
        {
            // Only the two delegated-send operations are recognized, so "Update" gives NotDefined.
            // This keeps the SendAs/SendOnBehalf distinction that convertOpType collapses.
            var operationType = obj.Properties["Operation"].Value.ToString();
            if (operationType.Equals("SendAs", StringComparison.OrdinalIgnoreCase))
                return MailSendType.SendAs;
            else if (operationType.Equals("SendOnBehalf", StringComparison.OrdinalIgnoreCase))
                return MailSendType.SendOnBehalf;
            else
                return MailSendType.NotDefined;
        }
        private static MailboxItemType objectType(PSObject obj)
        {
            // The Properties indexer yields null for a missing name, so both lookups are guarded
            // before Value is read.
            var folderOp = obj.Properties["DestFolderId"] == null
                ? null : obj.Properties["DestFolderId"].Value;
            var sourceItemOp = obj.Properties["SourceItemSubjectsList"] == null
                ? null : obj.Properties["SourceItemSubjectsList"].Value;

            // Whitespace counts as set; only a missing value, a null value or a zero-length string
            // form leaves the flag off.
            bool isSourceItemSet = sourceItemOp != null && sourceItemOp.ToString().Length > 0;
            // MailboxItem is always present, and the Folder bit is added on top. Example: a
            // SourceItemSubjectsList of "Budget; Notes" gives MailboxItem | Folder, while an empty
            // list gives MailboxItem alone.
            MailboxItemType resType = MailboxItemType.MailboxItem;
            if (isSourceItemSet)
            {
                resType |= MailboxItemType.Folder;
            }
            return resType;
        }

        private static ChangeType convertOpType(PSObject obj, MailboxItemType lastObjectType)
        {
            var operationStr = obj.Properties["Operation"].Value.ToString();
            if (operationStr.Equals("Create", StringComparison.OrdinalIgnoreCase))
                return ChangeType.Create;
            if (operationStr.Equals("Copy", StringComparison.OrdinalIgnoreCase) || operationStr.Equals("Move", StringComparison.OrdinalIgnoreCase) || operationStr.Equals("MoveToDeletedItems", StringComparison.OrdinalIgnoreCase))
            {
                // The Folder bit wins over MailboxItem. Example: a Move whose record had a
                // non-empty SourceItemSubjectsList carries MailboxItem | Folder and returns Move;
                // without that list it carries only MailboxItem and returns MailItemMove. With
                // neither bit set, control falls through to the -1 result.
                if ((lastObjectType & MailboxItemType.Folder) == MailboxItemType.Folder)
                    return ChangeType.Move;
                else if ((lastObjectType & MailboxItemType.MailboxItem) == MailboxItemType.MailboxItem)
                    return ChangeType.MailItemMove;
            }
            else if (operationStr.Equals("Copy", StringComparison.OrdinalIgnoreCase) || operationStr.Equals("Move", StringComparison.OrdinalIgnoreCase))
            {
                if ((lastObjectType & MailboxItemType.MailboxItemFolder) == MailboxItemType.MailboxItemFolder)
                    return ChangeType.Copy;
                else if ((lastObjectType & MailboxItemType.Folder) == MailboxItemType.Folder)
                    return ChangeType.FolderCopy;
                else if ((lastObjectType & MailboxItemType.MailboxItem) == MailboxItemType.MailboxItem)
                    return ChangeType.MailboxItemCopy;
            }
            else if (operationStr.Equals("Update", StringComparison.OrdinalIgnoreCase))
            {
                return ChangeType.Modify;
            }
            else if (operationStr.Equals("SendAs", StringComparison.OrdinalIgnoreCase))
            {
                return ChangeType.SendAs;
            }
            else if (operationStr.Equals("SendOnBehalf", StringComparison.OrdinalIgnoreCase))
            {
                // SendOnBehalf yields the same ChangeType as SendAs; callers that need the
                // distinction read OperationSendType.
                return ChangeType.SendAs;
            }
            else if (operationStr.Equals("HardDelete", StringComparison.OrdinalIgnoreCase))
            {
                return ChangeType.Purge;
            }
            else if (operationStr.Equals("FolderBind", StringComparison.OrdinalIgnoreCase))
            {
                return ChangeType.FolderBind;
            }
            else
            {
                // An unrecognized operation, e.g. "SoftDelete", is logged as a warning rather than
                // thrown, and control falls through to the -1 result.
                Trace.TraceWarning("MailboxAuditLogParser unknown operation '{0}'", lastObjectType);
            }
            // Any operation that returns nothing above ends here as -1 cast to ChangeType, which
            // callers must treat as unknown.
            return (ChangeType)(-1);
        }
    }
}
