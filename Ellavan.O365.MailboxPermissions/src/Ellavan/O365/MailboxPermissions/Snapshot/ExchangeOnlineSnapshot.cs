/*
 * Holds the per-kind stores of one Exchange Online permissions snapshot, each opened on a path
 * supplied by PermissionsSnapshotPathManager, and exposes them through interface-typed properties.
 * Several stores are built from others: the three MailboxSnapshot stores get RecipientPermissions,
 * UnifiedGroups combines the unified-group mailboxes with Mailboxes, UnifiedGroupMembership and
 * SecurityPrincipals, MailFolders gets Mailboxes, and MembershipSnapshot gets this whole object.
 * Because the properties simply return the fields, the order of construction decides whether each
 * store receives a real dependency or null. Dispose releases the stores one after another.
 */
using System;
using Ellavan.ADA.ExchangeServer;
using Ellavan.O365.AzureAd.MsGraph;

namespace Ellavan.O365.MailboxPermissions.Snapshot
{
	public class ExchangeOnlineSnapshot : IExchangeOnlineSnapshot, IDisposable
	{
		private readonly MailboxSnapshot mailboxes;

		private readonly MailboxSnapshot groupObjects;

		private readonly SubjectSnapshot groupSubjects;

		private readonly SecurityPrincipalSnapshot securityPrincipals;

		private readonly UnifiedGroupSnapshot unifiedGroups;

		private readonly UnifiedGroupMembershipSnapshot unifiedGroupMembership;

		private readonly MembershipSnapshot membershipSnapshot;

		private readonly RecipientSnapshot recipients;

		private readonly UnmappedPrincipalsSnapshot unmappedPrincipals;

		private readonly MailFolderSnapshot mailFolders;

		private readonly RecipientPermissionsSnapshot recipientPermissions;

		/// <summary>
		/// No property exposes this store; it reaches callers only through the UnifiedGroupSnapshot
		/// built from it in the constructor.
		/// </summary>
		private readonly MailboxSnapshot unifiedGroupMailboxes;

		public ExchangeOnlineSnapshot(PermissionsSnapshotPathManager manager)
		{
			// Created first because the three MailboxSnapshot constructors below read it through
			// the RecipientPermissions property, which would return null if this line came later.
			this.recipientPermissions = new RecipientPermissionsSnapshot(manager.GetRecipientPermissionPath());
			this.mailboxes = new MailboxSnapshot(manager.GetMailboxResultPath(), this.RecipientPermissions);
			this.groupObjects = new MailboxSnapshot(manager.GetGroupObjectsPath(), this.RecipientPermissions);
			this.groupSubjects = new SubjectSnapshot(manager.GetGroupSubjectsPath());
			this.securityPrincipals = new SecurityPrincipalSnapshot(manager.GetSecurityPrincipalPath());
			this.recipients = new RecipientSnapshot(manager.GetRecipientPath());
			this.unifiedGroupMembership = new UnifiedGroupMembershipSnapshot(manager.GetUnifiedGroupsMembershipPath());
			this.unifiedGroupMailboxes = new MailboxSnapshot(manager.GetUnifiedGroupsPath(), this.RecipientPermissions);
			// Has to follow the assignments of unifiedGroupMailboxes, mailboxes,
			// unifiedGroupMembership and securityPrincipals, since the properties read here return
			// null until those fields are set.
			this.unifiedGroups = new UnifiedGroupSnapshot(this.unifiedGroupMailboxes, this.Mailboxes, this.UnifiedGroupMembership, this.SecurityPrincipals);
			this.unmappedPrincipals = new UnmappedPrincipalsSnapshot(manager.GetNotResolvedPath());
			this.mailFolders = new MailFolderSnapshot(manager.GetMailFoldersPath(), this.Mailboxes);
			// Passes this while the constructor is still running; placing it last means every
			// other field is already assigned when MembershipSnapshot receives the object.
			this.membershipSnapshot = new MembershipSnapshot(manager.GetSecurityPrincipalMembershipPath(), this);
		}

		public IMailboxSnapshot Mailboxes
		{
			get
			{
				return this.mailboxes;
			}
		}

		public IMailboxSnapshot GroupObjects
		{
			get
			{
				return this.groupObjects;
			}
		}

		public ISubjectSnapshot GroupSubjects
		{
			get
			{
				return this.groupSubjects;
			}
		}

		public ISecurityPrincipalSnapshot SecurityPrincipals
		{
			get
			{
				return this.securityPrincipals;
			}
		}

		public IUnifiedGroupSnapshot UnifiedGroups
		{
			get
			{
				return this.unifiedGroups;
			}
		}

		public IUnifiedGroupMembershipSnapshot UnifiedGroupMembership
		{
			get
			{
				return this.unifiedGroupMembership;
			}
		}

		public IMembershipSnapshot MembershipSnapshot
		{
			get
			{
				return this.membershipSnapshot;
			}
		}

		public IRecipientSnapshot Recipients
		{
			get
			{
				return this.recipients;
			}
		}

		public IUnmappedPrincipalsSnapshot UnmappedPrincipals
		{
			get
			{
				return this.unmappedPrincipals;
			}
		}

		public IMailFolderSnapshot MailFolders
		{
			get
			{
				return this.mailFolders;
			}
		}

		public IRecipientPermissionsSnapshot RecipientPermissions
		{
			get
			{
				return this.recipientPermissions;
			}
		}

		public void Dispose()
		{
			this.mailboxes.Dispose();
			this.groupObjects.Dispose();
			this.groupSubjects.Dispose();
			this.securityPrincipals.Dispose();
			this.unifiedGroupMailboxes.Dispose();
			this.unifiedGroupMembership.Dispose();
			this.membershipSnapshot.Dispose();
			this.recipients.Dispose();
			this.unmappedPrincipals.Dispose();
			this.mailFolders.Dispose();
			this.recipientPermissions.Dispose();
		}
	}
}
