/*
 * Turns management API exchange events into mailbox audit log events. Events whose origin is not
 * Nomba yield null, and the collection overload drops them. A kept event has its fields copied,
 * its folder possibly borrowed from the item's parent folder, its affected items and listed
 * folders turned into source items and source folders, and finally an object type derived from
 * those folders.
 */
using System.Collections.Generic;
using System.Linq;
using Ellavan.ADA.ExchangeServer.MailboxAuditLog;
using Ellavan.O365.AzureAd.ManagementApi;
using Ellavan.O365.AzureAd.ManagementApi.Converter;
using MailboxAuditLogFolder = Ellavan.ADA.ExchangeServer.MailboxAuditLog.MailboxAuditLogFolder;
using ManagementApiFolder = Ellavan.O365.AzureAd.ManagementApi.MailboxAuditLogFolder;

namespace Ellavan.O365.MailboxAudit.NodeConverters
{
	/// <summary>
    /// Converts MAAPI Exchange Event to a Mailbox Audit Log event
    /// </summary>
	public class MaapiToMailboxAuditLogConverter
	{
		/// <summary>
		/// Decides each event's origin, which gates whether it is converted at all.
		/// </summary>
		private readonly ExchangeEventOriginDeterminer exchangeEventOriginDeterminer;

		public MaapiToMailboxAuditLogConverter()
		{
			this.exchangeEventOriginDeterminer = new ExchangeEventOriginDeterminer();
		}

		/// <summary>
		/// DestFolder, Folder, Mailbox and Item are read without null checks, so they must be set
		/// on any Nomba event passed in.
		/// </summary>
		public MailboxAuditLogEvent Convert(MaapiExchangeEvent exchangeEvent)
		{
			// MailboxAuditLogs can contain any other "Epm"-s (like RecipientTracking), so we need to skip every other messages
			if (exchangeEventOriginDeterminer.DetermineExchangeEventTypeOrigin(exchangeEvent) != ExchangeEventOrigin.Nomba)
			{
				return null;
			}

			MailboxAuditLogEvent mailboxAuditLogEvent = new MailboxAuditLogEvent
			{
				OriginatingServer = exchangeEvent.OriginatingServer,
				DestinationFolder = new MailboxAuditLogFolder
				{
					Id = exchangeEvent.DestFolder.Id,
					PathName = exchangeEvent.DestFolder.Path
				},
				Folder = new MailboxAuditLogFolder
				{
					Id = exchangeEvent.Folder.Id,
					PathName = exchangeEvent.Folder.Path
				},
				Mailbox = new Ellavan.ADA.ExchangeServer.MailboxAuditLog.Mailbox
				{
					Id = exchangeEvent.Mailbox.Id,
					OwnerUpn = exchangeEvent.Mailbox.OwnerUpn,
					OwnerSid = exchangeEvent.Mailbox.OwnerSid
				},
				Operation = MailboxAuditLogOperationParser.GetNombaEventType(exchangeEvent.Operation),
				ItemSubject = exchangeEvent.Item.Subject,
				InternalLogonType = exchangeEvent.InternalLogonType,
				ClientIPAddress = exchangeEvent.ClientIpAddress,
				ClientMachineName = string.IsNullOrEmpty(exchangeEvent.ClientMachineName) ? string.Empty : exchangeEvent.ClientMachineName,
				ClientVersion = exchangeEvent.ClientVersion,
				ClientProcessName = exchangeEvent.ClientProcessName,
				CrossMailboxOperation = exchangeEvent.CrossMailboxOperation,
				ClientInfoString = exchangeEvent.ClientInfoString,
				ExternalAccess = exchangeEvent.ExternalAccess,
				LogonType = exchangeEvent.LogonType,
				LastAccessed = exchangeEvent.TimeGenerated,
				OperationResult = exchangeEvent.OperationResult,
				LogonUserDisplayName =
				 string.IsNullOrEmpty(exchangeEvent.LogonUserDisplayName) ? exchangeEvent.UserId : exchangeEvent.LogonUserDisplayName,
				LogonUserSid = exchangeEvent.LogonUserSid
			};

			// With no folder id but an item id, the item's parent folder stands in as the folder.
			// The item is also added to the caller's AffectedItems, so the loop below records it
			// as a source item.
			if (string.IsNullOrEmpty(exchangeEvent.Folder.Id) && !string.IsNullOrEmpty(exchangeEvent.Item.Id))
			{
				if (!string.IsNullOrEmpty(exchangeEvent.Item.ParentFolder.Id))
				{
					mailboxAuditLogEvent.Folder.Id = exchangeEvent.Item.ParentFolder.Id;
					mailboxAuditLogEvent.Folder.PathName = exchangeEvent.Item.ParentFolder.Path;
				}
				exchangeEvent.AffectedItems.Add(exchangeEvent.Item);
			}

			if (!string.IsNullOrEmpty(exchangeEvent.SendAsUserSmtp) || !string.IsNullOrEmpty(exchangeEvent.SendOnBehalfOfUserSmtp))
            {
				// SendAs takes precedence: SendAs "" and SendOnBehalfOf "b@x" gives "b@x"; both
				// set gives the SendAs value.
				mailboxAuditLogEvent.MailboxResolvedOwnerName = new List<string>
				{
					exchangeEvent.SendAsUserSmtp,
					exchangeEvent.SendOnBehalfOfUserSmtp
				}.FirstOrDefault(s => !string.IsNullOrEmpty(s));
			}

			// An item with an id or a subject becomes a source item. One with neither reaches
			// CreateSourceFolder and is recorded as its parent folder instead.
			foreach (AffectedItem item in exchangeEvent.AffectedItems)
			{
				var sourceItem = CreateSourceItem(item);
				if (sourceItem != null)
				{
					mailboxAuditLogEvent.SourceItems.Add(sourceItem);
					continue;
				}
				var sourceFolder = CreateSourceFolder(item);
				if (sourceFolder != null)
				{
					mailboxAuditLogEvent.SourceFolders.Add(sourceFolder);
				}
			}

			// Every folder listed on the event is added as a source folder, with no filtering.
			foreach (ManagementApiFolder mailboxAuditLogFolder in exchangeEvent.Folders)
			{
				mailboxAuditLogEvent.SourceFolders.Add(CreateSourceFolder(mailboxAuditLogFolder));
			}

			// Must run last, because it reads the SourceFolders and Folder.Id filled above.
			mailboxAuditLogEvent.ObjectType = GetMailboxItemType(mailboxAuditLogEvent);

			return mailboxAuditLogEvent;
		}

		public ICollection<MailboxAuditLogEvent> Convert(ICollection<MaapiExchangeEvent> exchangeEvents)
		{
			// Input order is kept, but the result can be shorter than the input.
			return exchangeEvents
				.Select(Convert)
				.Where(mailboxAuditLogEvent => mailboxAuditLogEvent != null)
				.ToList();
		}

		private MailboxAuditLogSourceItem CreateSourceItem(AffectedItem affectedItem)
		{
			if (string.IsNullOrEmpty(affectedItem.Id) && string.IsNullOrEmpty(affectedItem.Subject))
			{
				return null;
			}
			return new MailboxAuditLogSourceItem
			{
				SourceItemFolderPathName = affectedItem.ParentFolder.Path,
				SourceItemId = affectedItem.Id,
				SourceItemSubject = affectedItem.Subject
			};
		}

		private MailboxAuditLogFolder CreateSourceFolder(ManagementApiFolder folder)
		{
			MailboxAuditLogFolder mailboxAuditLogFolder = new MailboxAuditLogFolder
			{
				Id = folder.Id,
				PathName = folder.Path
			};
			return mailboxAuditLogFolder;
		}

		private MailboxAuditLogFolder CreateSourceFolder(AffectedItem affectedItem)
		{
			// Returns null only for an item that has a subject but no id.
			if (string.IsNullOrEmpty(affectedItem.Id) && !string.IsNullOrEmpty(affectedItem.Subject))
				return null;
			var mailboxAuditLogFolder = new MailboxAuditLogFolder
			{
				Id = affectedItem.ParentFolder.Id,
				PathName = affectedItem.ParentFolder.Path
			};
			return mailboxAuditLogFolder;
		}

		private static MailboxItemType GetMailboxItemType(MailboxAuditLogEvent mailboxAuditLogEvent)
		{
			MailboxItemType mailboxItemType = MailboxItemType.MailboxItem;
			// Always includes MailboxItem; for example, folder id "F1" with no source folders
			// gives MailboxItem | Folder.
			if (mailboxAuditLogEvent.SourceFolders.Any() || !string.IsNullOrEmpty(mailboxAuditLogEvent.Folder.Id))
			{
				mailboxItemType |= MailboxItemType.Folder;
			}
			return mailboxItemType;
		}
	}
}
