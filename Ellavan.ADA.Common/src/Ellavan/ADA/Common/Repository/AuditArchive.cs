namespace Ellavan.ADA.Common.Repository
{
    /// <summary>
    /// Represents particular archive storage like SI-T snapshot, AD Metadata, Session files, AD Logs as a register OR aggregated storeage like ADAArchive that includes membership.
    /// </summary>
    public abstract class AuditArchive
    {

        /// <summary>
        /// Each archive exposes its membership archive through this property.
        /// </summary>
        public abstract MembershipAuditArchive Membership { get; }

    }
}
