/*
 * Walks one mailbox's mail folder tree through Microsoft Graph delta requests, one wave of batch
 * commands at a time. GetNextCommands hands out the queued commands and clears the queue. The
 * caller sends them and passes each response to the command's callback, which may queue more
 * commands for the next call. The chain is a root delta, then a folder delta built from the first
 * result's parentFolderId, then child-folder deltas that repeat while ChildFolderCount is above
 * zero. Folders from the second step are kept for GetNewFolders, their descendants hang off
 * Childs, and an empty GetNextCommands result means nothing is pending.
 */
using Ellavan.Auditing.Services;
using Ellavan.Common.AzureApi.JSON;
using Ellavan.Common.MicrosoftGraph;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.AccessControl;

namespace Ellavan.O365.AzureAd.MsGraph
{
    public class MailboxFolderBatchTask
    {
        public MailboxFolderBatchTask(Guid mailbox, IFilter<MailboxFolder> filter = null)
        {
            this.mailbox = mailbox;
            this.filter = filter;
        }
        private readonly Guid mailbox;
        /// <summary>
        /// A null filter keeps every folder; otherwise any folder for which Filter returns true is
        /// dropped.
        /// </summary>
        private readonly IFilter<MailboxFolder> filter;
        /// <summary>
        /// False until the first GetNextCommands call, which uses it to queue the root delta
        /// request exactly once.
        /// </summary>
        private bool nextCommandsReady;
        /// <summary>
        /// Commands queued by response callbacks and drained by GetNextCommands, so each command is
        /// handed out once and is not queued again if its response never arrives.
        /// </summary>
        private readonly List<MailboxFolderBatchCommand> nextCommands = new List<MailboxFolderBatchCommand>();

        private static readonly string InboxWellKnownName = "inbox";
        private static readonly string SentWellKnownName = "sentitems";


        /// <summary>
        /// Folders found by ProcessFoldersDelta since the last GetNewFolders call; their children
        /// are reached through Childs, not stored here.
        /// </summary>
        private readonly List<MailboxFolder> newFolders = new List<MailboxFolder>();

        public IEnumerable<MailboxFolderBatchCommand> GetNextCommands()
        {
            if (!nextCommandsReady)
            {
                nextCommandsReady = true;
                var command = new MailboxFolderBatchCommand(
                    new BatchRequest(mailbox, $"/users/{mailbox}/mailFolders/delta", false), ProcessRootDelta);
                nextCommands.Add(command);
            }

            // Returns a copy and clears the queue, so callbacks that add commands while the caller
            // runs this batch fill the queue for the next call instead.
            if (nextCommands.Any())
            {
                var commands = new List<MailboxFolderBatchCommand>();
                commands.AddRange(nextCommands);
                nextCommands.Clear();
                return commands;

            }
            return new List<MailboxFolderBatchCommand>();
        }

        /// <summary>
        /// Returns true, after tracing, when the response carries a Graph error or has no Values;
        /// callers then stop handling that response.
        /// </summary>
        private bool CheckError(BatchResponse response)
        {
            if (response.Body.Error)
            {
                System.Diagnostics.Trace.TraceInformation($"Error while collecting mailbox '{mailbox}' folders. Error code: '{response.Body.ErrorCode}'. Error message: '{response.Body.ErrorMessage}'. Request:" + response.Request.Request);
                return true;
            }

            if (response.Body.Values == null)
            {
                System.Diagnostics.Trace.TraceInformation($"Request for mailbox '{mailbox}' folders return no values.");
                return true;
            }

            return false;
        }

        private void ProcessRootDelta(BatchResponse response)
        {
            if (CheckError(response)) return;

            var values = new List<JsonVal>(response.Body.Values);
            if (!values.Any())
            {
                System.Diagnostics.Trace.TraceInformation($"Request for mailbox '{mailbox}' folders return empty response.");
                return;
            }

            // Only the first value is read, and its parentFolderId becomes the deltaToken of the
            // next request.
            var folderItem = values.First().GetNodeValue();
            folderItem.TryGetValue("parentFolderId", out string parentFolderId);
            string deltaUrl =
                $"/users/{mailbox}/mailFolders/delta?$select=id&$deltaToken={parentFolderId}";
            // The request id stays the mailbox GUID, as in the root request; at most one such
            // request per mailbox is pending at a time.
            var command = new MailboxFolderBatchCommand(new BatchRequest(mailbox, deltaUrl, true), ProcessFoldersDelta);
            nextCommands.Add(command);
        }

        private void ProcessFoldersDelta(BatchResponse response)
        {
            if (CheckError(response)) return;
            var values = new List<JsonVal>(response.Body.Values);
            if (!values.Any())
            {
                System.Diagnostics.Trace.TraceInformation($"Request for mailbox '{mailbox}' folders return empty response.");
                return;
            }

            // Only the first returned folder is kept; it becomes the top of the tree that child
            // requests fill in.
            var folderItem = values.First().GetNodeValue();
            var folder = CreateFolder(folderItem, mailbox);
            // A dropped folder also loses its whole subtree, since no child command is queued for
            // it.
            if (filter == null || !filter.Filter(folder))
            {
                var command = CreateCommand(folder);
                nextCommands.Add(command);
                newFolders.Add(folder);
            }
        }

        private MailboxFolderBatchCommand CreateCommand(MailboxFolder parentFolder)
        {
            var deltaUrl =
                $"/users/{mailbox}/mailFolders/{parentFolder.ObjectId}/childFolders/delta";
            // Each child request gets a fresh GUID id, so several child requests for one mailbox
            // can share a batch without clashing in the caller's id lookup.
            var request = new BatchRequest(Guid.NewGuid(), deltaUrl, true);
            // The callback captures parentFolder and attaches each kept child to its Childs list.
            // Each level of nesting costs one more round of GetNextCommands, because a child with
            // ChildFolderCount above zero only queues its own command when this response is
            // handled.
            Action<BatchResponse> onResponse = (response) =>
            {
                if (CheckError(response)) return;
                foreach (var child in response.Body.Values)
                {
                    var folder = CreateFolder(child.GetNodeValue(), mailbox);
                    if (filter == null || !filter.Filter(folder))
                    {
                        parentFolder.Childs.Add(folder);
                        if (folder.ChildFolderCount > 0)
                        {
                            var command = CreateCommand(folder);
                            nextCommands.Add(command);
                        }
                    }
                }
            };
            return new MailboxFolderBatchCommand(request, onResponse);
        }

        public IEnumerable<MailboxFolder> GetNewFolders()
        {
            // Copies and then clears the list, so each folder is returned once and a second call
            // with no new responses returns nothing.
            var folders = new List<MailboxFolder>();
            folders.AddRange(newFolders);
            //Clear to get only new folders
            newFolders.Clear();
            return folders;
        }

        /// <summary>
        /// Numeric fields are read as strings and parsed, so a count that is missing or not an
        /// integer becomes 0.
        /// </summary>
        private MailboxFolder CreateFolder(JsonNode item, Guid mbxGuid)
        {
            var folder = new MailboxFolder();
            folder.MailboxGuid = mbxGuid;
            string odataType;
            item.TryGetValue("@odata.type", out odataType);
            item.TryGetValue("id", out string id);
            item.TryGetValue("displayName", out string name);
            item.TryGetValue("parentFolderId", out string parentId);
            item.TryGetValue("wellKnownName", out string wellKnownName);
            folder.DisplayName = name;
            folder.ObjectType = odataType;
            folder.ObjectId = id;
            folder.ParentFolderId = parentId;
            folder.WellKnownName = wellKnownName;
            item.TryGetValue("childFolderCount", out string childFolderCount);
            item.TryGetValue("unreadItemCount", out string unreadItemCount);
            item.TryGetValue("totalItemCount", out string totalItemCount);
            int.TryParse(childFolderCount, out int childFolderCountNumber);
            folder.ChildFolderCount = childFolderCountNumber;
            int.TryParse(unreadItemCount, out int unreadItemCountNumber);
            folder.UnreadItemCount = unreadItemCountNumber;
            int.TryParse(totalItemCount, out int totalItemCountNumber);
            folder.TotalItemCount = totalItemCountNumber;
            var sddl = string.Empty;
            if (item.TryGetJsonNodes("singleValueExtendedProperties", out var extendedProperties))
            {
                foreach (var property in extendedProperties)
                {
                    var sdProperty = property.GetNodeValue();
                    // Reusing id only overwrites the local; ObjectId was already set above. The
                    // first extended property whose id matches either constant, ignoring case,
                    // supplies the encoded descriptor.
                    if (sdProperty.TryGetValue("id", out id) &&
                        (string.Equals(id, SentWellKnownName, StringComparison.OrdinalIgnoreCase) ||
                         string.Equals(id, InboxWellKnownName, StringComparison.OrdinalIgnoreCase)))
                    {
                        sdProperty.TryGetValue("value", out sddl);
                        break;
                    }
                }
            }
            // An empty value gives an empty SDDL without decoding.
            folder.SecurityDescriptorSddl = !string.IsNullOrEmpty(sddl) ? GetSecurityDescriptor(sddl) : string.Empty;
            return folder;
        }
        /// <summary>
        /// Decodes base64 data whose first two bytes hold, low byte first, the offset of a security
        /// descriptor, and renders that descriptor as SDDL with all sections. For bytes 0x14 0x00
        /// the offset is (0x00 &lt;&lt; 8) + 0x14 = 20.
        /// </summary>
        public static string GetSecurityDescriptor(string value)
        {
            var buffer = Convert.FromBase64String(value);
            int offset = buffer[1] << 8;
            offset += buffer[0];
            var rawSd = new RawSecurityDescriptor(buffer, offset);
            return rawSd.GetSddlForm(AccessControlSections.All);
        }
    }
}
