namespace Ellavan.Spa.Sit.StatusStorage
{
    using Ellavan.Spa.Common.Sit.StatusStorage.Entity;

    /// <summary>
    /// Mail container light level storage part.
    /// </summary>
    internal class MailContainerLevelStorage : ContainerLevelStorage
    {
        // Lost from the file; the Factory builds it on the host status file's accessor, which the
        // base class keeps.
        public MailContainerLevelStorage(Ellavan.Spa.Common.Core.IStorageAccessor<Ellavan.Spa.Common.Sit.StatusStorage.Entity.CommonStatus> storageAccessor)
            : base(storageAccessor)
        {
        }

        /// <summary>
        /// Gets mail level from provided container status.
        /// </summary>
        /// <param name="status">A status to get level from.</param>
        /// <returns>Mail level.</returns>
        protected override StatusLevel GetLevel(ContainerStatus status)
        {
            // The mail level is read straight from the record, so the container base class works
            // on it without knowing which field holds it.
            return status.MailStatus;
        }

        /// <summary>
        /// Sets mail level on provided container status.
        /// </summary>
        /// <param name="status">A status to set level to.</param>
        /// <param name="level">A new mail level.</param>
        protected override void SetLevel(ContainerStatus status, StatusLevel level)
        {
            // This writes into the caller's status object, so the change shows only once that
            // object is stored again.
            status.MailStatus = level;
        }
    }
}
