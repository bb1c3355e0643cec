/*
 * Wraps a MailboxFolder together with its owning Mailbox, a path and a name so that a folder can
 * be handled as a PSExchangeObject.
 */
using System;
using Ellavan.ADA.ExchangeServer;
using Ellavan.O365.AzureAd.MsGraph;

namespace Ellavan.O365.MailboxPermissions.Snapshot
{
	public class MailFolder : PSExchangeObject
	{
		private readonly MailboxFolder folder;

		private readonly string path;

		private readonly string name;

		private readonly Mailbox parentMailbox;

		public MailFolder(MailboxFolder folder, Mailbox parent, string path, string name)
		{
			this.folder = folder;
			this.path = path;
			this.name = name;
			this.parentMailbox = parent;
		}

		public MailboxFolder Info
		{
			get
			{
				return this.folder;
			}
		}

		public string Path
		{
			get
			{
				return this.path;
			}
		}

		public string Name
		{
			get
			{
				return this.name;
			}
		}

		public Mailbox ParentMailbox
		{
			get
			{
				return this.parentMailbox;
			}
		}

		/// <summary>
		/// Identity is read-only: it returns the wrapped folder's ObjectId, and assigning it throws
		/// NotSupportedException.
		/// </summary>
		public override string Identity
		{
			get
			{
				return this.Info.ObjectId;
			}
			set
			{
				throw new NotSupportedException();
			}
		}
	}
}
