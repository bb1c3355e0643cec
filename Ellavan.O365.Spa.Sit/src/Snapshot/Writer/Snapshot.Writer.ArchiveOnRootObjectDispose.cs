/*
 * Records file paths that the wrapped writers report and, when this object is disposed, copies
 * each recorded file into one zip archive. GetCommonSnapshotWriter and
 * GetSiteCollectionSnapshotWriter wrap the inner writer's results and hand each wrapper a
 * callback, built by getRootHandler or getSiteCollectionHandler, that adds a path to m_roots.
 * Dispose then creates a single ZipArchiveStream and runs archiveRoot once per recorded path
 * against that shared stream. Callers must be finished with the returned writers before calling
 * Dispose, because paths added afterwards are not archived.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Sit.Snapshot.Writer;
using Ellavan.Common.Compression;

namespace Ellavan.O365.Spa.Sit.Snapshot.Writer
{
    internal class SnapshotWriterArchiveOnRootObjectDispose : ISnapshotWriter
    {
        #region Private Fields

        private readonly ISnapshotWriter m_snapshotWriter;

        private readonly int m_bufferSize;

        private readonly string m_archivePassword;

        private readonly PathResolver.IPathResolver m_pathResolver;

        /// <summary>
        /// Paths to archive, filled through the handler callbacks. As a set, it stores a path
        /// reported twice only once, so that file is archived once.
        /// </summary>
        private readonly HashSet<string> m_roots;

        private readonly ICreationPolicy<ZipArchiveStream> m_ZipArchiveStreamCreationPolicy;

        #endregion Private Fields

        #region Constructors and Destructors

        public SnapshotWriterArchiveOnRootObjectDispose(
            ISnapshotWriter snapshotWriter,
            int bufferSize,
            string archivePassword,
            PathResolver.IPathResolver pathResolver,
            ICreationPolicy<ZipArchiveStream> zipArchiveStreamCreationPolicy)
        {
            m_snapshotWriter = snapshotWriter ?? throw new ArgumentNullException("snapshotWriter");
            m_bufferSize = bufferSize;
            m_archivePassword = archivePassword;
            m_pathResolver = pathResolver ?? throw new ArgumentNullException("pathResolver");
            m_ZipArchiveStreamCreationPolicy = zipArchiveStreamCreationPolicy ?? throw new ArgumentNullException("zipArchiveStreamCreationPolicy");
            m_roots = new HashSet<string>();
        }

        #endregion Constructors and Destructors

        #region Public Methods and Operators

        public ICommonWriter GetCommonSnapshotWriter()
        {
            var commonSnapshotWriter = m_snapshotWriter.GetCommonSnapshotWriter();
            var commonPath = m_pathResolver.GetCommonPath();
            // The wrapper gets the path from m_pathResolver and a callback that records paths in
            // m_roots.
            return new CommonWriterArchiveOnRootObjectDispose(commonSnapshotWriter, commonPath, getRootHandler());
        }

        public ISiteCollectionWriter GetSiteCollectionSnapshotWriter(int siteCollectionId)
        {
            var siteCollectionSnapshotWriter = m_snapshotWriter.GetSiteCollectionSnapshotWriter(siteCollectionId);
            return new SiteCollectionWriterArchiveOnRootObjectDispose(
                siteCollectionSnapshotWriter,
                m_pathResolver.GetSiteCollectionPath(siteCollectionId),
                getSiteCollectionHandler(siteCollectionId));
        }

        #endregion Public Methods and Operators

        #region Methods

        public void Dispose()
        {
            // One archive stream is created for all roots and disposed only after every archive
            // action has run. It is still created and disposed when m_roots is empty, with no
            // entries written.
            using (var zipArchiveStream = m_ZipArchiveStreamCreationPolicy.Create())
            {
                // Each root becomes its own action so that Execute can run them as a batch rather
                // than stopping the loop on the first throw.
                Execute.AllThrowingAggregatedException(m_roots.Select(root => (Action)(() => archiveRoot(root, zipArchiveStream))));
            }
        }

        private void archiveRoot(string root, ZipArchiveStream zipArchiveStream)
        {
            using (Stream sourceStream = Helper.GetFileReadStream(root))
            using (Stream targetStream = Helper.GetArchiveWriteStream(root, zipArchiveStream, m_archivePassword))
            {
                // Copies in chunks of m_bufferSize. The target stream is disposed before the
                // source stream because of the nesting order of the using statements.
                StreamUtils.CopyTo(sourceStream, targetStream, m_bufferSize);
            }
        }

        private Action<string> getRootHandler()
        {
            return (rootPath) => m_roots.Add(rootPath);
        }

        private Action<string> getSiteCollectionHandler(int siteCollectionId)
        {
            return (rootPath) => m_roots.Add(rootPath);
        }

        #endregion Methods
    }
}
