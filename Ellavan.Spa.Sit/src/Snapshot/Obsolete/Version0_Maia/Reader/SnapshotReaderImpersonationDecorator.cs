/*
 * Wraps an ISnapshotReader so that the common and site collection readers it hands out are
 * themselves wrapped in impersonation decorators built with the same token creation policy. The
 * calls go straight to the inner reader, which does the actual work, and disposal is forwarded to
 * it.
 */
namespace Ellavan.Spa.Sit.Snapshot.Obsolete.Version0_Maia.Reader {

    using Ellavan.Spa.Common;
    using Ellavan.Spa.Common.Impersonation;

    #region Obsolete.Maia_7_92.Reader.SnapshotReaderImpersonationDecorator

    /// <summary>
    /// The snapshot reader impersonation decorator.
    /// </summary>
    internal class SnapshotReaderImpersonationDecorator : Impersonable, ISnapshotReader {

        #region Fields

        /// <summary>
        /// The wrapped reader that every call delegates to; the constructor rejects null.
        /// </summary>
        private readonly ISnapshotReader snapshotReader;

        #endregion

        #region Constructors

        public SnapshotReaderImpersonationDecorator(ISnapshotReader snapshotReader, ICreationPolicy<ImpersonationToken> tokenCreationPolicy)
            : base(tokenCreationPolicy) {
            // check arguments
            this.snapshotReader = Throw.IfNullElseReturn(snapshotReader, "snapshotReader reader is null");
        }

        #endregion

        #region ISnapshotReader

        /// <summary>
        /// Gets the snapshot reader.
        /// </summary>
        public ICommonSnapshotReader GetCommonSnapshotReader() {
            ICommonSnapshotReader reader = this.snapshotReader.GetCommonSnapshotReader();
            // tokenCreationPolicy comes from the Impersonable base, so the child decorator uses
            // the same token creation policy as this one.
            CommonSnapshotReaderImpersonationDecorator decorator = new CommonSnapshotReaderImpersonationDecorator(reader, this.tokenCreationPolicy);
            return decorator;
        }

        /// <summary>
        /// Gets the snapshot reader.
        /// </summary>
        public ISiteCollectionSnapshotReader GetSiteCollectionSnapshotReader(int siteCollectionId) {
            ISiteCollectionSnapshotReader reader = this.snapshotReader.GetSiteCollectionSnapshotReader(siteCollectionId);
            // siteCollectionId is passed through unchecked; only the inner reader resolves it.
            SiteCollectionSnapshotReaderImpersonationDecorator decorator = new SiteCollectionSnapshotReaderImpersonationDecorator(reader, this.tokenCreationPolicy);
            return decorator;
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose() {
            // Only the inner reader is disposed; readers returned earlier are not disposed here.
            this.snapshotReader.Dispose();
        }

        #endregion

    }

    #endregion

}
