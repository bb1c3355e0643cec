/*
 * Runs snapshot reader creation under impersonation. Each reader it returns is wrapped in a
 * matching impersonation decorator built with the same token creation policy, so later reads
 * through that reader are impersonated as well.
 */
using Ellavan.Spa.Common.Impersonation;

namespace Ellavan.Spa.Sit.Snapshot.Reader
{
    internal class SnapshotReaderImpersonationDecorator : Impersonable, ISnapshotReader
    {
        private readonly ISnapshotReader _snapshotReader;

        public SnapshotReaderImpersonationDecorator(ISnapshotReader snapshotReader,
            Ellavan.Common.Sit.CreationPolicy.ICreationPolicy<ImpersonationToken> impersonationTokenCp) : base(impersonationTokenCp)
        {
            _snapshotReader = Ellavan.Common.Sit.Throw.IfNullElseReturn(snapshotReader, nameof(snapshotReader));
        }

        #region ISnapshotReader Members

        public ICommonSnapshotReader GetCommonSnapshotReader()
        {
            // The impersonation context is disposed as the method returns, after the wrapped
            // reader has been created under it.
            using (this.CreateImpersonationContext())
            {
                return new CommonSnapshotReaderImpersonationDecorator(_snapshotReader.GetCommonSnapshotReader(),
                    tokenCreationPolicy);
            }
        }

        public ISiteCollectionSnapshotReader GetSiteCollectionSnapshotReader(int siteCollectionId)
        {
            using (this.CreateImpersonationContext())
            {
                return new SiteCollectionSnapshotReaderImpersonationDecorator(
                    _snapshotReader.GetSiteCollectionSnapshotReader(siteCollectionId), tokenCreationPolicy);
            }
        }

        public void Dispose()
        {
            // Disposal passes through to the wrapped reader without opening an impersonation
            // context.
            _snapshotReader.Dispose();
        }

        #endregion
    }
}
