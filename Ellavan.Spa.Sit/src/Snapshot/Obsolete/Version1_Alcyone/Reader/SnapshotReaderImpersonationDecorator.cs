/*
 * Runs the wrapped reader's getters under an impersonation context taken from the Impersonable
 * base. Each reader they return is wrapped in the matching impersonation decorator, built with the
 * same token creation policy. Disposal passes straight through to the wrapped reader.
 */
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Impersonation;

namespace Ellavan.Spa.Sit.Snapshot.Obsolete.Version1_Alcyone.Reader
{

    internal class SnapshotReaderImpersonationDecorator : Impersonable, ISnapshotReader
    {
        private readonly ISnapshotReader _snapshotReader;

        public SnapshotReaderImpersonationDecorator(ISnapshotReader snapshotReader, ICreationPolicy<ImpersonationToken> tokenCreationPolicy)
            : base(tokenCreationPolicy)
        {
            _snapshotReader = Throw.IfNullElseReturn(snapshotReader, nameof(snapshotReader));
        }

        #region Implementation of ISnapshotReader

        public ICommonSnapshotReader GetCommonSnapshotReader()
        {
            // The context covers only the creation of the inner reader and is disposed as soon as
            // the wrapped reader is returned.
            using (CreateImpersonationContext())
            {
                return new CommonSnapshotReaderImpersonationDecorator(_snapshotReader.GetCommonSnapshotReader(), tokenCreationPolicy);
            }
        }

        public ISiteCollectionSnapshotReader GetSiteCollectionSnapshotReader(int siteCollectionId)
        {
            using (CreateImpersonationContext())
            {
                return new SiteCollectionSnapshotReaderImpersonationDecorator(_snapshotReader.GetSiteCollectionSnapshotReader(siteCollectionId), tokenCreationPolicy);
            }
        }

        #endregion

        #region Implementation of IDisposable

        /// <summary>
        /// Runs outside any impersonation context.
        /// </summary>
        public void Dispose()
        {
            _snapshotReader.Dispose();
        }

        #endregion
    }
}
