/*
 * Immutable record of one invitee on a sharing link, holding the link id and type, two nullable
 * principal ids and an email. All of them are stored exactly as passed.
 */
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums;

namespace Ellavan.O365.Spa.Sit.Snapshot.Adapter.Entity
{
    public class SharingLinkInviteeInfo
    {
        private readonly int _linkId;
        private readonly SharingLinkType _linkType;
        /// <summary>
        /// Both ids are nullable, so either may be absent; the constructor requires neither of
        /// them, nor the email, to be set.
        /// </summary>
        private readonly long? _inviteeId;
        private readonly long? _invitedBy;
        private readonly string _inviteeEmail;

        public SharingLinkInviteeInfo(
            int linkId,
            SharingLinkType linkType,
            long? inviteeId,
            long? invitedBy,
            string inviteeEmail)
        {
            _linkId = linkId;
            _linkType = linkType;
            _inviteeId = inviteeId;
            _invitedBy = invitedBy;
            _inviteeEmail = inviteeEmail;
        }

        public int LinkId => _linkId;

        public SharingLinkType LinkType => _linkType;

        public long? InviteeId => _inviteeId;

        public long? InvitedBy => _invitedBy;

        public string InviteeEmail => _inviteeEmail;
    }
}
