// Written from its caller (154 SqlaSitManagerServiceFactory, which hands it to the remote sessions'
// reader decorator policy) and from the interface it decorates (ISnapshotReader): the reader of a
// snapshot on remote storage, lost from Ellavan.SQLA.Sit. Opening the server and database parts
// runs under the account of the remote storage, as the other products' decorators do.
using Ellavan.Common.Sit;
using Ellavan.Common.Sit.CreationPolicy;
using Ellavan.Common.Sit.Impersonation;
using Ellavan.SQLA.Sit.Snapshot.Reader;

namespace Ellavan.SQLA.Sit.Snapshot.Impersonation
{
    public sealed class SnapshotReaderImpersonationDecorator : Impersonable, ISnapshotReader
    {
        private readonly ISnapshotReader wrappedReader;

        public SnapshotReaderImpersonationDecorator(ISnapshotReader wrappedReader, ICreationPolicy<ImpersonationToken> policy)
            : base(policy)
        {
            this.wrappedReader = Throw.IfNullElseReturn(wrappedReader, nameof(wrappedReader));
        }

        public IServerReader GetServerReader()
        {
            using (CreateImpersonationContext())
                return wrappedReader.GetServerReader();
        }

        public IDatabaseReader GetDatabaseReader(int id)
        {
            using (CreateImpersonationContext())
                return wrappedReader.GetDatabaseReader(id);
        }

        public void Dispose()
        {
            wrappedReader.Dispose();
        }
    }
}
