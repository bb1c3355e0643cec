/*
 * Converts one available sharing link, paired with the id of the object it shares, into a snapshot
 * SharingLink. As a side effect it pushes the link's invitee records to a consumer. A fresh link
 * id is drawn first and reused both in those records and in the returned link, tying the two
 * together. Author id and web id are fixed per instance, so one converter serves links under a
 * single web.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.O365.Spa.Sit.Collect.ObjectModel;
using Ellavan.O365.Spa.Sit.Snapshot.Adapter.Entity;
using Ellavan.O365.Spa.Sit.Snapshot.Adapter.IdGenerator.FakeContext;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.SiteCollection;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Consumer;
using Ellavan.Spa.Common.Converter;
using Ellavan.Spa.Common.IdGenerator;
using SharingLinkType = Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums.SharingLinkType;
using SharingLink = Ellavan.O365.Spa.Sit.Snapshot.Entity.SiteCollection.SharingLink;

namespace Ellavan.O365.Spa.Sit.Snapshot.Adapter.Converter
{
    class SharingLinkConverter : IConverter<AvailableLinkWithSharingObjectId, SharingLink>
    {
        /// <summary>
        /// Reported as the sole invitee of anonymous links.
        /// </summary>
        readonly int authorId;
        /// <summary>
        /// Paired with each link's RoleDefinitionId to look up the permission level, in the same
        /// way PrinicpalPermissionConverter pairs a web id with a level id.
        /// </summary>
        readonly string webId;
        readonly IIdGenerator relationIdGenerator;
        readonly ISharingLinkContextIdGenerator<long> sharingLinkIdGenerator;
        readonly IContextIdGenerator<long> principalIdGenerator;
        readonly ISharingLinkContextIdGenerator<string> contentIdGenerator;
        readonly IContextIdGenerator<SpoWebIdPermissionLevelId> permissionLevelIdGenerator;
        readonly IConsumer<SharingLinkInviteeInfo> sharingLinkInviteeInfoConsumer;

        public SharingLinkConverter(
            int authorId,
            string webId,
            IIdGenerator relationIdGenerator,
            ISharingLinkContextIdGenerator<long> sharingLinkIdGenerator,
            IContextIdGenerator<long> principalIdGenerator,
            ISharingLinkContextIdGenerator<string> contentIdGenerator, 
            IContextIdGenerator<SpoWebIdPermissionLevelId> permissionLevelIdGenerator,
            IConsumer<SharingLinkInviteeInfo> sharingLinkInviteeInfoConsumer)
        {
            this.authorId = authorId;
            this.webId = webId;
            this.relationIdGenerator = relationIdGenerator ?? throw new ArgumentNullException(nameof(relationIdGenerator));
            this.sharingLinkIdGenerator = sharingLinkIdGenerator ?? throw new ArgumentNullException(nameof(sharingLinkIdGenerator));
            this.principalIdGenerator = principalIdGenerator ?? throw new ArgumentNullException(nameof(principalIdGenerator));
            this.contentIdGenerator = contentIdGenerator ?? throw new ArgumentNullException(nameof(contentIdGenerator));
            this.permissionLevelIdGenerator = permissionLevelIdGenerator ?? throw new ArgumentNullException(nameof(permissionLevelIdGenerator));
            this.sharingLinkInviteeInfoConsumer = sharingLinkInviteeInfoConsumer ?? throw new ArgumentNullException(nameof(sharingLinkInviteeInfoConsumer));
        }
        
        public SharingLink Convert(AvailableLinkWithSharingObjectId input)
        {
            // This id is taken with no input, so it does not depend on the link's content. It must
            // be drawn before the invitees are built, because every invitee record carries it.
            var sharingLinkId = this.relationIdGenerator.GenerateId();
            var linkType = EnumsConverter.ConvertToSharingLinkType(input.AvailableLink.LinkKind);

            IEnumerable<SharingLinkInviteeInfo> invitees;
            // Anonymous view and edit links get exactly one invitee record naming the author, with
            // a null inviter and email, whatever Invitees holds.
            if (linkType == SharingLinkType.AnonymousView ||
                linkType == SharingLinkType.AnonymousEdit)
            {
                invitees = new[]
                {
                    new SharingLinkInviteeInfo(sharingLinkId, linkType, this.authorId, null, null)
                };
            }
            else
            {
                // For other link kinds, each invitee maps to one record. If the link or its
                // invitee list is null, an empty sequence is put instead.
                invitees = input.AvailableLink
                    ?.Invitees
                    ?.Select(invitee => new SharingLinkInviteeInfo(
                        sharingLinkId,
                        linkType,
                        invitee.PId,
                        invitee.InvitedBy,
                        invitee.Email)) ?? Array.Empty<SharingLinkInviteeInfo>();
            }
            // Invitees are handed over before any further id is generated, so the consumer
            // receives them even if a later step throws.
            this.sharingLinkInviteeInfoConsumer.Put(invitees);

            var permissionLevelId = this.permissionLevelIdGenerator.GenerateId(
                new SpoWebIdPermissionLevelId(
                    this.webId, input.AvailableLink.RoleDefinitionId));

            var securableObjectId = this.contentIdGenerator.GenerateIdFromSharingLink(input.SharingObjectId);

            // The claim id is resolved from the link's GroupId through the sharing-link generator.
            // This is separate from the principal generator used for LinkClaimId and CreatedById.
            var claimId = this.sharingLinkIdGenerator.GenerateIdFromSharingLink(input.AvailableLink.GroupId);

            // A missing LinkClaimId becomes -1; for example, a link with no claim gets a parent
            // link id of -1. Both branches yield a value, so reading Value below cannot fail.
            int? parentLinkId = input.AvailableLink.LinkClaimId != null
                                    ? this.principalIdGenerator.GenerateId(input.AvailableLink.LinkClaimId.Value)
                                    : -1;

            // The expiration fields and the active, deleted, default and has-claim flags are
            // copied unchanged. CreatedById is mapped through the principal generator.
            return new SharingLink(
                sharingLinkId,
                permissionLevelId,
                securableObjectId,
                claimId,
                parentLinkId.Value,
                this.principalIdGenerator.GenerateId(input.AvailableLink.CreatedById),
                input.AvailableLink.IsActive,
                input.AvailableLink.IsDeleted,
                input.AvailableLink.IsDefault,
                input.AvailableLink.HasLinkClaim,
                linkType,
                input.AvailableLink.ExpirationDateTime,
                input.AvailableLink.ExpirationModifiedDate);
        }
    }
}
