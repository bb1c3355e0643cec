/*
 * Immutable record of one sharing link. It holds the link's own id, its target object id and its
 * type, all copied from a SharingLink, plus the id and GUID of the object that represents the link
 * and an optional anonymous-access flag.
 */
using System;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Common;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.SiteCollection;

namespace Ellavan.O365.Spa.Sit.Upload.Importer.Farm
{
    internal class LinkIdInfo
    {
        private readonly int m_linkObjectId;
        private readonly Guid m_linkObjectGuid;
        private readonly int m_linkId;
        private readonly int m_targetObjectId;
        private readonly SharingLinkType m_linkType;
        private readonly bool? m_anonAccess;

        /// <summary>
        /// Without the anonAccess argument, AnonAccess stays null, which is distinct from false.
        /// </summary>
        public LinkIdInfo(SharingLink link, Guid linkObjectGuid, int linkObjectId)
        {
            m_linkId = link.Id;
            m_targetObjectId = link.ObjectId;
            m_linkType = link.Type;
            m_linkObjectGuid = linkObjectGuid;
            m_linkObjectId = linkObjectId;
        }

        /// <summary>
        /// Chains to the three-argument constructor first, so the copied link fields are set before
        /// the flag.
        /// </summary>
        public LinkIdInfo(SharingLink link, Guid linkObjectGuid, int linkObjectId, bool? anonAccess)
            : this(link, linkObjectGuid, linkObjectId)
        {
            m_anonAccess = anonAccess;
        }

        public int LinkObjectId => m_linkObjectId;
        public Guid LinkObjectGuid => m_linkObjectGuid;
        public int LinkId => m_linkId;
        public int TargetObjectId => m_targetObjectId;
        public SharingLinkType LinkType => m_linkType;
        public bool? AnonAccess => m_anonAccess;
    }
}
