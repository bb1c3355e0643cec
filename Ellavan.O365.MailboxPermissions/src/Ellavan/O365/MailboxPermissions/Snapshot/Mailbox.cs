/*
 * Pairs a PSMailbox with the SendAs recipient permissions granted on it and presents the pair as a
 * PSExchangeObject whose Identity and Guid are read from the wrapped mailbox. The permissions
 * passed in are copied into a collection this object creates; a null argument leaves that
 * collection empty.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Ellavan.ADA.ExchangeServer;

namespace Ellavan.O365.MailboxPermissions.Snapshot
{
	public class Mailbox : PSExchangeObject
	{
		private readonly PSMailbox mailbox;

		/// <summary>
		/// SendAs returns this same mutable collection, so callers can keep adding permissions
		/// after construction.
		/// </summary>
		private readonly ICollection<PSRecipientPermission> sendAs = new Collection<PSRecipientPermission>();

		public Mailbox(PSMailbox mailbox, IEnumerable<PSRecipientPermission> permissions = null)
		{
			this.mailbox = mailbox;
			if (permissions != null)
			{
				using (IEnumerator<PSRecipientPermission> enumerator = permissions.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						PSRecipientPermission item = enumerator.Current;
						this.SendAs.Add(item);
					}
				}
			}
		}

		public override string Identity
		{
			get
			{
				// Reads Identity through the PSExchangeObject type of the wrapped mailbox;
				// assigning Identity on this wrapper throws NotSupportedException.
				return ((PSExchangeObject)this.Info).Identity;
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		public Guid Guid
		{
			get
			{
				return this.Info.ExchangeObjectId;
			}
		}

		public PSMailbox Info
		{
			get
			{
				return this.mailbox;
			}
		}

		public ICollection<PSRecipientPermission> SendAs
		{
			get
			{
				return this.sendAs;
			}
		}
	}
}
