/*
 * Wraps a snapshot reader so that each sub-reader is obtained under impersonation. Each returned
 * sub-reader is itself wrapped in the matching impersonation decorator with the same token
 * creation policy, so later reads on it are impersonated as well. Dispose is forwarded without
 * opening a context.
 */
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Impersonation;

namespace Ellavan.O365.Spa.Sit.Snapshot.Reader.Decorators
{
    internal class SnapshotReaderImpersonationDecorator : Impersonable, ISnapshotReader
    {
        private readonly ISnapshotReader wrappedReader;

        public SnapshotReaderImpersonationDecorator(ISnapshotReader wrappedReader, ICreationPolicy<ImpersonationToken> policy)
            : base(policy)
        {
            this.wrappedReader = wrappedReader.IfNullElseReturn(nameof(wrappedReader));
        }

        public ICommonReader GetCommonSnapshotReader()
        {
            // The context covers only fetching the inner reader; the returned decorator opens its
            // own contexts for each read.
            using (CreateImpersonationContext())
                return new CommonReaderImpersonationDecorator(wrappedReader.GetCommonSnapshotReader(), tokenCreationPolicy);
        }

        public ISiteCollectionReader GetSiteCollectionSnapshotReader(int index)
        {
            using (CreateImpersonationContext())
                return new SiteCollectionReaderImpersonationDecorator(wrappedReader.GetSiteCollectionSnapshotReader(index), tokenCreationPolicy);
        }

        public void Dispose()
        {
            wrappedReader.Dispose();
        }
    }
}
