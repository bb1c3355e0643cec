/*
 * Turns each sharing-link invitee record into a SharingLinkMembership for the downstream consumer.
 * Raw principal ids go through the shared principal id generator, and email invitees go through a
 * generator keyed by this adapter's site collection id. For organization and flexible links the
 * invitee is resolved by id first, then by email, and UnknownInviteesDetectedEvent is raised when
 * neither is present. For anonymous links the invitee id is passed on without the generator and
 * with no inviter, and other link types are ignored.
 */
using System;
using System.Collections.Generic;
using Ellavan.O365.Spa.Sit.Snapshot.Adapter.Entity;
using Ellavan.Spa.Common.Consumer;
using Ellavan.Spa.Common.IdGenerator;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.SiteCollection;

namespace Ellavan.O365.Spa.Sit.Snapshot.Adapter
{
	public class SharingLinkConsumerAdapter : IConsumer<SharingLinkInviteeInfo>
	{
		private readonly IContextIdGenerator<long> principalIdGenerator;
		private readonly IContextIdGeneratorPerSiteCollection<string> emailPrincipalIdGenerator;
		private readonly IConsumer<SharingLinkMembership> membershipConsumer;
		private readonly int siteCollectionId;
		/// <summary>
		/// Backing delegate for the explicit event accessors; only Put invokes it, when an invitee
		/// has neither id nor email.
		/// </summary>
		private EventHandler<SharingLinkInviteeInfo> unknownInviteesDetectedEvent;

		public SharingLinkConsumerAdapter(int siteCollectionId, IContextIdGenerator<long> principalIdGenerator, IContextIdGeneratorPerSiteCollection<string> emailPrincipalIdGenerator, IConsumer<SharingLinkMembership> membershipConsumer)
		{
			this.principalIdGenerator = principalIdGenerator ?? throw new ArgumentNullException(nameof(principalIdGenerator));
			this.emailPrincipalIdGenerator = emailPrincipalIdGenerator ?? throw new ArgumentNullException(nameof(emailPrincipalIdGenerator));
			this.membershipConsumer = membershipConsumer ?? throw new ArgumentNullException(nameof(membershipConsumer));
			this.siteCollectionId = siteCollectionId;
		}

		public event EventHandler<SharingLinkInviteeInfo> UnknownInviteesDetectedEvent
		{
			add => this.unknownInviteesDetectedEvent += value;
			remove => this.unknownInviteesDetectedEvent -= value;
		}

		public void Put(SharingLinkInviteeInfo instance)
		{
			switch (instance.LinkType)
			{
				case SharingLinkType.Flexible:
				case SharingLinkType.OrganizationEdit:
				case SharingLinkType.OrganizationView:
					// -1 marks an unknown inviter; for example InvitedBy = 42 is mapped through
					// the generator, while a missing InvitedBy yields -1.
					var invitedBy = instance.InvitedBy.HasValue ? this.principalIdGenerator.GenerateId(instance.InvitedBy.Value) : -1;
					if (instance.InviteeId != null)
					{
						this.membershipConsumer.Put(new SharingLinkMembership(instance.LinkId, this.principalIdGenerator.GenerateId((long)instance.InviteeId), invitedBy));
					}
					else if (!string.IsNullOrEmpty(instance.InviteeEmail))
					{
						// The email id is generated from this adapter's site collection id
						// together with the address.
						this.membershipConsumer.Put(new SharingLinkMembership(instance.LinkId, this.emailPrincipalIdGenerator.GenerateId(this.siteCollectionId, instance.InviteeEmail), invitedBy));
					}
					else
					{
						// The sender is null, subscribers receive the whole record, and no
						// membership is emitted for it.
						this.unknownInviteesDetectedEvent?.Invoke(null, instance);
					}

					break;
				case SharingLinkType.AnonymousEdit:
				case SharingLinkType.AnonymousView:
					// The invitee id is cast straight to int instead of going through the
					// principal id generator, and the inviter is always -1.
					this.membershipConsumer.Put(new SharingLinkMembership(instance.LinkId, (int)instance.InviteeId, -1));
					break;
				default:
					// Unlisted link types produce neither a membership nor an event.
					return;
			}
		}

		public void Put(IEnumerable<SharingLinkInviteeInfo> instances)
		{
			// Items are handled one at a time, in input order, through the single-item Put.
			foreach (var instance in instances)
				this.Put(instance);
		}
	}
}
