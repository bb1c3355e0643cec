/*
 * Turns a site collection's sharing links into two result sets and returns them together as a
 * SharingLinksIndexingResult. For organization view and edit links that have not expired, each
 * member of the link gets permissions at the link's level on the shared object and on every object
 * its SharePoint group holds permissions on. For Flexible links, only members that the risk graph
 * knows as FakeEmailPrincipal are recorded as memberships of the link's SharePoint group. All
 * other link types contribute nothing.
 */
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.SiteCollection;
using Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.RiskGraph;
using Ellavan.Spa.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.Indexer.SiteCollection
{
	internal class SharingLinkIndexer
	{
		private readonly IEnumerable<SharingLink> sharingLinks;
		private readonly IEnumerable<SharingLinkMembership> sharingLinkMemberships;
		private readonly IEnumerable<SpoGroupPermission> sharePointGroupPermissions;
		/// <summary>
		/// Read only by BuildFakePrincipalMemberships, to look up each member's principal type.
		/// </summary>
		private readonly IRiskGraph graph;

		public SharingLinkIndexer(IRiskGraph graph, IEnumerable<SharingLink> sharingLinks, IEnumerable<SharingLinkMembership> sharingLinkMemberships, IEnumerable<SpoGroupPermission> sharePointGroupPermissions)
		{
			this.sharingLinks = Throw.IfNullElseReturn(sharingLinks, nameof(sharingLinks));
			this.sharingLinkMemberships = Throw.IfNullElseReturn(sharingLinkMemberships, nameof(sharingLinkMemberships));
			this.sharePointGroupPermissions = Throw.IfNullElseReturn(sharePointGroupPermissions, nameof(sharePointGroupPermissions));
			this.graph = Throw.IfNullElseReturn(graph, nameof(graph));
		}

		public SharingLinksIndexingResult IndexSharingLinks()
		{
			var fakePrincipalMemberships = new HashSet<SpoGroupMembership>();
			var groupLinkPermissions = new HashSet<ObjectPrincipalPermission>();

			// Maps each SharePoint group to the distinct object ids it has permissions on;
			// grouping first keeps ToDictionary from meeting a duplicate key.
			var groupPermissionsDictionary = sharePointGroupPermissions.GroupBy(p => p.SpoGroupId).ToDictionary(p => p.Key, p => p.Select(x => x.SpoObjectId).Distinct());
			// Maps each link id to the principal ids of its members, keeping their order and any
			// repeats.
			var linkMembershipsDictionary = sharingLinkMemberships.GroupBy(p => p.LinkId).ToDictionary(p => p.Key, p => p.Select(x => x.PrincipalId).ToList());

			foreach (var sharingLink in sharingLinks)
			{
				// A link with no membership rows grants nothing, so it is skipped before either
				// branch indexes the dictionary by its id.
				if (!linkMembershipsDictionary.ContainsKey(sharingLink.Id)) continue;
				switch (sharingLink.Type)
				{
					case SharingLinkType.OrganizationEdit:
					case SharingLinkType.OrganizationView:
						// Expiry is checked only on this branch; a link whose group holds no
						// permissions is also skipped.
						if (groupPermissionsDictionary.ContainsKey(sharingLink.SharePointGroupId) && !IsExpired(sharingLink.ExpirationDateTime))
							groupLinkPermissions.AddRange(BuildGroupLinkPermission(sharingLink, linkMembershipsDictionary[sharingLink.Id], groupPermissionsDictionary[sharingLink.SharePointGroupId].ToList()));
						break;
					case SharingLinkType.Flexible:
						fakePrincipalMemberships.AddRange(BuildFakePrincipalMemberships(linkMembershipsDictionary[sharingLink.Id], sharingLink.SharePointGroupId));
						break;
				}
			}

			return new SharingLinksIndexingResult(fakePrincipalMemberships, groupLinkPermissions);
		}

		private IEnumerable<SpoGroupMembership> BuildFakePrincipalMemberships(IEnumerable<int> principalIds, int sharePointGroupId)
		{
			var fakeIds = new HashSet<SpoGroupMembership>();

			foreach (var principalId in principalIds)
			{
				// Principal ids the graph does not know are silently dropped.
				if (!graph.TryGetPrincipal(principalId, out var principal)) continue;
				if (principal.Type == PrincipalType.FakeEmailPrincipal)
				{
					fakeIds.Add(new SpoGroupMembership(sharePointGroupId, principalId));
				}
			}

			return fakeIds;
		}

		/// <summary>
		/// With 2 members and 3 group objects, this yields up to 2 × (1 + 3) = 8 permissions, all
		/// at the link's level.
		/// </summary>
		private static IEnumerable<ObjectPrincipalPermission> BuildGroupLinkPermission(SharingLink sharingLink, IEnumerable<int> membershipIds, List<int> groupObjectIds)
		{
			var groupLinkPermissions = new HashSet<ObjectPrincipalPermission>();
			foreach (var principalId in membershipIds)
			{
				groupLinkPermissions.Add(new ObjectPrincipalPermission(sharingLink.LevelId, principalId, sharingLink.ObjectId));

				foreach (var rootObjectId in groupObjectIds)
				{
					groupLinkPermissions.Add(new ObjectPrincipalPermission(sharingLink.LevelId, principalId, rootObjectId));
				}
			}

			return groupLinkPermissions;
		}

		/// <summary>
		/// A null expiration means the link never expires; the value is converted to UTC before it
		/// is compared with the current UTC time.
		/// </summary>
		private static bool IsExpired(DateTime? expirationDateTime) => expirationDateTime.HasValue && expirationDateTime.Value.ToUniversalTime() < DateTime.UtcNow;
	}
}
