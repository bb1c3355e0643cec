/*
 * Translates a raw mailbox audit log event into one or more Change records for the audit data
 * model. Convert decides how many changes an event yields. Move, Copy and HardDelete produce one
 * change per source folder and one per source item, and other operations produce a single change
 * for the event's own folder. ConvertToChange fills each Change: it builds the object path, maps
 * the operation to an ActionType, and attaches move/copy folder details and client, delegate and
 * IP properties. It returns null when the mapper filters out the user or the path, and those
 * results are dropped from the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Ellavan.Common.Services;

using Ellavan.ADA.ExchangeServer.MailboxAuditLog;
using Ellavan.O365.ExchangeAuditDataModel;
using Ellavan.O365.ExchangeOnline.AALEventProcessing;
using Ellavan.O365.MailboxAudit.Resources;

namespace Ellavan.O365.MailboxAudit.NodeConverters
{
    public class MailboxAuditEventToMailboxEventChange
    {
        /// <summary>
        /// Shared filter that ConvertToChange consults to drop events by user and by object path.
        /// </summary>
        private readonly AALEventMapper _mapper;

        public MailboxAuditEventToMailboxEventChange()
        {
            _mapper = new AALEventMapper();
        }

        #region Convertations

        /// <summary>
        /// Each supported operation maps to one ActionType, and read-like operations such as
        /// FolderAccessed, MessageBind and MailboxLogin all map to Read. Any other operation throws
        /// ArgumentException, which propagates out of Convert.
        /// </summary>
        private static ActionType ConvertActionType(MailboxAuditLogEvent.EventType auditOperation)
        {
            switch (auditOperation)
            {
                case MailboxAuditLogEvent.EventType.Copy:
                    return ActionType.Copied;
                case MailboxAuditLogEvent.EventType.HardDelete:
                    return ActionType.Removed;
                case MailboxAuditLogEvent.EventType.FolderAccessed:
                case MailboxAuditLogEvent.EventType.MessageBind:
                case MailboxAuditLogEvent.EventType.MailboxLogin:
                    return ActionType.Read;
                case MailboxAuditLogEvent.EventType.Create:
                    return ActionType.Added;
                case MailboxAuditLogEvent.EventType.Update:
                    return ActionType.Modified;
                case MailboxAuditLogEvent.EventType.Move:
                    return ActionType.Moved;
                case MailboxAuditLogEvent.EventType.SendAzureAdOnlyAsUser:
                case MailboxAuditLogEvent.EventType.SendAsDelegate:
                    return ActionType.Sent;
                default:
                    throw new ArgumentException("Unknown audit operation: " + auditOperation.ToString());
            }
        }

        /// <summary>
        /// Builds the object path by concatenation. For non-message types it is owner UPN plus
        /// path, for example "user@x" and "/Inbox" give "user@x/Inbox". Message types also append
        /// the subject, using the EmptySubject resource when the subject is missing. A null or
        /// empty path contributes nothing.
        /// </summary>
        private static string DefineChangeObjectType(MailboxAuditLogEvent maEvent, string path, string subject, string objectType)
        {
            // Compared against the resource string by ordinal Equals, so objectType must be
            // non-null here.
            if (!objectType.Equals(Resources.Resources.ChangeObjectTypeMessage))
                return maEvent.Mailbox.OwnerUpn + (string.IsNullOrEmpty(path) ? string.Empty : path);
            if (string.IsNullOrEmpty(subject))
                subject = Resources.Resources.EmptySubject;

            return maEvent.Mailbox.OwnerUpn + (string.IsNullOrEmpty(path) ? string.Empty : path + string.Empty) + subject;
        }

        private static ChangeObjectProperty GetObjectPropertyDelegateInfo(MailboxAuditLogEvent maEvent)
        {
            // Only the two send operations get a delegate property. SendAzureAdOnlyAsUser is keyed
            // as SendOnBehalfSmtpAddress and SendAsDelegate as SendAsUser, and both take the
            // resolved owner name as value.
            if (maEvent.Operation == MailboxAuditLogEvent.EventType.SendAzureAdOnlyAsUser ||
                maEvent.Operation == MailboxAuditLogEvent.EventType.SendAsDelegate)
            {
                var key = maEvent.Operation == MailboxAuditLogEvent.EventType.SendAzureAdOnlyAsUser ? ChangeProperties.SendOnBehalfSmtpAddress : ChangeProperties.SendAsUser;
                var cop = new ChangeObjectProperty(key);
                cop.Values.Add(maEvent.MailboxResolvedOwnerName);
                return cop;
            }

            return null;
        }

        /// <summary>
        /// Chooses the object type for single-change operations. Unlisted operations fall back to
        /// the message type rather than throwing.
        /// </summary>
        private static string GetChangeObjectType(MailboxAuditLogEvent maEvent)
        {
            string result;
            switch (maEvent.Operation)
            {
                case MailboxAuditLogEvent.EventType.FolderAccessed:
                    result = Resources.Resources.ChangeObjectTypeFolder;
                    break;
                case MailboxAuditLogEvent.EventType.Create:
                case MailboxAuditLogEvent.EventType.MessageBind:
                case MailboxAuditLogEvent.EventType.SendAzureAdOnlyAsUser:
                case MailboxAuditLogEvent.EventType.SendAsDelegate:
                case MailboxAuditLogEvent.EventType.Update:
                    result = Resources.Resources.ChangeObjectTypeMessage;
                    break;
                case MailboxAuditLogEvent.EventType.MailboxLogin:
                    result = Resources.Resources.ChangeObjectTypeMailbox;
                    break;
                case MailboxAuditLogEvent.EventType.Copy:
                case MailboxAuditLogEvent.EventType.HardDelete:
                case MailboxAuditLogEvent.EventType.Move:
                    result = string.Empty;
                    break;
                default:
                    result = Resources.Resources.ChangeObjectTypeMessage;
                    break;
            }
            return result;
        }

        private Change ConvertToChange(MailboxAuditLogEvent maEvent, string path, string subject, string objectType)
        {
            // User filtering runs before any path work, so omitted users cost no further
            // processing.
            if (_mapper.IsOmitUser(maEvent.LogonUserDisplayName)) //omit story by user list
                return null;

            // The path is filtered on its final, owner-prefixed form, so omit rules must match
            // that full string.
            var materializedPath = DefineChangeObjectType(maEvent, path, subject, objectType);
            if (_mapper.IsOmitPath(materializedPath))
                return null;

            var changeMaEvent = new Change();
            changeMaEvent.Subject.Initiator = maEvent.LogonUserDisplayName;
            changeMaEvent.Subject.OriginatingServer = FormatOriginatingServerInfo(maEvent.OriginatingServer);
            changeMaEvent.Subject.ModificationTime = maEvent.LastAccessed;
            changeMaEvent.Action = ConvertActionType(maEvent.Operation);
            changeMaEvent.ObjectType = objectType;
            changeMaEvent.ObjectPath = materializedPath;
            changeMaEvent.Name = maEvent.MailboxResolvedOwnerName;
            // A fresh GUID is generated per change, so two changes never share a DuplicateId, even
            // when they come from the same event.
            changeMaEvent.DuplicateId = Guid.NewGuid();

            // Move and Copy record the folder change as a Value detail. The previous value is the
            // event's Folder path and the current value is the DestinationFolder path, so both
            // must be set for these operations.
            if (maEvent.Operation == MailboxAuditLogEvent.EventType.Move ||
                maEvent.Operation == MailboxAuditLogEvent.EventType.Copy)
            {

                var changeDetail = new ChangeDetail
                {
                    PropertyName = Resources.Resources.Folder,
                    PropertyNameInternal = ChangeProperties.ObjectPath,
                    PropertyType = DetailValueType.Value
                };
                changeDetail.PreviousValues.Add(maEvent.Folder.PathName);
                changeDetail.CurrentValues.Add(maEvent.DestinationFolder.PathName);

                changeMaEvent.ChangeDetails.Add(changeDetail);
            }

            // Properties are added in a fixed order: delegate, client info, then client IP. Each
            // is skipped when its builder returns null.
            var delegateProperty = GetObjectPropertyDelegateInfo(maEvent);
            if (delegateProperty != null)
                changeMaEvent.ObjectProperties.Add(delegateProperty);

            var objectProperty = GetObjectPropertyClientInfo(maEvent);
            if (objectProperty != null)
                changeMaEvent.ObjectProperties.Add(objectProperty);

            var ipAddressProperty = GetObjectPropertyClientIpAddressInfo(maEvent);
            if (ipAddressProperty != null)
                changeMaEvent.ObjectProperties.Add(ipAddressProperty);

            return changeMaEvent;
        }

        /// <summary>
        /// Keeps the text before the first '(' with trailing spaces trimmed, so "SRV01 (15.0)"
        /// becomes "SRV01". Null becomes empty. A string with no '(' or with '(' at index 0 is
        /// returned unchanged.
        /// </summary>
        private static string FormatOriginatingServerInfo(string initialOriginatingServerDescription)
        {
            if (initialOriginatingServerDescription == null)
                return string.Empty;

            int index = initialOriginatingServerDescription.IndexOf('(');
            if (index > 0)
                return initialOriginatingServerDescription.Substring(0, index).TrimEnd();

            return initialOriginatingServerDescription;
        }

        private static ChangeObjectProperty GetObjectPropertyClientInfo(MailboxAuditLogEvent maEvent)
        {
            ChangeObjectProperty cop = null;
            if (!string.IsNullOrEmpty(maEvent.ClientInfoString))
            {
                TraceHelper.TraceDebug("Found original info about the user's connection to this mailbox. ClientInfoString: {0}",
                    maEvent.ClientInfoString);
                var s = maEvent.ClientInfoString;
                
                // Only strings starting with "Client=", in any case, are parsed. Other non-empty
                // strings are stored exactly as received.
                if (s.StartsWith("Client=", StringComparison.OrdinalIgnoreCase))
                {
                    // Split breaks on every '=', so "Client=X;Action=Y" gives ["Client",
                    // "X;Action", "Y"]. Element 1 is then cut at the first ';', leaving "X".
                    string[] fieldAndValue = maEvent.ClientInfoString.Split('=');

                    if (fieldAndValue.Length >= 2)
                    {
                        s = fieldAndValue[1];
                        int index = s.IndexOf(";", StringComparison.OrdinalIgnoreCase);
                        
                        if (index > 0)
                            s = s.Substring(0, index);

                        // Known client names are swapped for their display resource by
                        // case-insensitive comparison. The Outlook branch only normalises casing
                        // to the resource's own text.
                        if (s.Equals(Resources.Resources.TitleOWA, StringComparison.OrdinalIgnoreCase))
                        {
                            s = Resources.Resources.TitleWebConsole;
                        }
                        else if (s.Equals(Resources.Resources.TitleOutlook, StringComparison.OrdinalIgnoreCase))
                        {
                            s = Resources.Resources.TitleOutlook;
                        }
                        else if (s.Equals(Resources.Resources.TitleService, StringComparison.OrdinalIgnoreCase))
                        {
                            s = Resources.Resources.TitleService2;
                        }
                    }
                }

                cop = new ChangeObjectProperty(ChangeProperties.ClientInfo);

                cop.Values.Add(s);
            }
            return cop;
        }

        private static ChangeObjectProperty GetObjectPropertyClientIpAddressInfo(MailboxAuditLogEvent maEvent)
        {
            ChangeObjectProperty cop = null;
            // The IP address is recorded as received, with no parsing or validation.
            if (!string.IsNullOrEmpty(maEvent.ClientIPAddress))
            {
                TraceHelper.TraceDebug("Found original info about the address of the computer from which this mailbox was accessed. ClientInfoString: {0}",
                    maEvent.ClientIPAddress);

                cop = new ChangeObjectProperty(ChangeProperties.ClientIpAddress);
                cop.Values.Add(maEvent.ClientIPAddress);
            }
            return cop;
        }

       

        #endregion
        /// <summary>
        /// Returns an empty list when every candidate change is filtered out, or when a move, copy
        /// or delete event has no source folders and no source items.
        /// </summary>
        public IEnumerable<Change> Convert(MailboxAuditLogEvent maEvent)
        {
            var list = new List<Change>();
            if (maEvent.Operation == MailboxAuditLogEvent.EventType.Move ||
                maEvent.Operation == MailboxAuditLogEvent.EventType.Copy ||
                maEvent.Operation == MailboxAuditLogEvent.EventType.HardDelete)
            {
                // Source folders are typed as folders with no subject. Source items below are
                // typed as messages, using their own folder path and subject.
                foreach (var folder in maEvent.SourceFolders)
                {
                    var cgmei = ConvertToChange(maEvent, folder.PathName, null,
                    Resources.Resources.ChangeObjectTypeFolder);
                    if (cgmei == null) continue;
                    list.Add(cgmei);
                }

                foreach (var item in maEvent.SourceItems)
                {
                    var cgmei = ConvertToChange(maEvent, item.SourceItemFolderPathName, item.SourceItemSubject,
                        Resources.Resources.ChangeObjectTypeMessage);
                    if (cgmei != null)
                        list.Add(cgmei);
                }
            }
            else
            {
                // Other operations produce one change based on the event's Folder and ItemSubject,
                // with the type chosen by GetChangeObjectType.
                var cgmei = ConvertToChange(maEvent, maEvent.Folder.PathName,maEvent.ItemSubject, GetChangeObjectType(maEvent));
                if (cgmei != null)
                    list.Add(cgmei);
            }
            return list;
        }
    }
}
