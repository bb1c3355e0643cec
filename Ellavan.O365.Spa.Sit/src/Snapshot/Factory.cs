/*
 * Plugs snapshot reader and writer construction into the shared holders:
 * RegisterSnapshotCreationPolicy registers three callbacks that unpack an object[] context and
 * pass it to the builders here. Readers come from one static policy built at type initialization,
 * which caches a reader per path string, tracks references, guards access with one lock and
 * disposes the underlying reader only when the path's last reference is released. Writers are
 * built fresh on each call as a chain of decorators around a zip archive stream, either a new
 * archive or an existing one opened for update.
 */
using Ellavan.Common.Compression;
using Ellavan.Common.Logging;
using Ellavan.O365.Spa.Sit.Snapshot.PathResolver;
using Ellavan.O365.Spa.Sit.Snapshot.Reader;
using Ellavan.O365.Spa.Sit.Snapshot.Reader.Decorators;
using Ellavan.O365.Spa.Sit.Snapshot.Reader.Proxy;
using Ellavan.O365.Spa.Sit.Snapshot.Writer;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.ContextFactory;
using Ellavan.Spa.Common.Impersonation;
using Ellavan.Spa.Common.Sit.Catalog.Decorator;
using Ellavan.Spa.Common.Sit.Catalog.SnapshotHolder;
using Ellavan.Spa.Common.Sit.Snapshot.Writer;
using System;
using System.IO;
using System.Linq;
using ZipArchiveStream = Ellavan.Common.Compression.ZipArchiveStream;

namespace Ellavan.O365.Spa.Sit.Snapshot
{
    internal static class Factory
    {
        #region Fields

        /// <summary>
        /// Created once, when the class is first used, and shared by every reader request, so all
        /// requests for the same path go through one cache and one lock.
        /// </summary>
        private static readonly IContextCreationPolicy<ISnapshotReader, string> _snapshotReaderCreationPolicy = CreateSnapshotReaderCreationPolicy();

        #endregion // Fields

        #region Internal Methods

        /// <summary>
        /// Each callback checks the context length and element types before building; reader
        /// contexts are [path], writer contexts are [path, archive], and impersonation contexts are
        /// [reader, impersonation token policy].
        /// </summary>
        public static void RegisterSnapshotCreationPolicy()
        {
            PathSnapshotHolder.ReaderCreationPolicy.Register(
                ContextCreationPolicyFactory.Create<ISnapshotReader, object[]>(
                    context =>
                    {
                        Throw.IfCountNotEqual(context, 1, LogMessages.TemplateMethodParameterTypeNotValidError);

                        Throw.IfNotOfTypeElseConvert(context[0], LogMessages.TemplateMethodParameterTypeNotValidError, out string path);

                        ISnapshotReader result = CreateSnapshotReader(path);

                        return result;
                    }
                    )
                );

            PathSnapshotHolder.WriterCreationPolicy.Register(
                ContextCreationPolicyFactory.Create<ISnapshotWriter, object[]>(
                    context =>
                    {
                        Throw.IfCountNotEqual(context, 2, LogMessages.TemplateMethodParameterTypeNotValidError);

                        Throw.IfNotOfTypeElseConvert(context[0], LogMessages.TemplateMethodParameterTypeNotValidError, out string path);
                        Throw.IfNotOfTypeElseConvert(context[1], LogMessages.TemplateMethodParameterTypeNotValidError, out string archive);

                        // Writers requested through the holder always start a new archive, opened
                        // in Create mode.
                        ISnapshotWriter result = GetNewArchiveSnapshotWriter(path, archive);

                        return result;
                    }
                    )
                );

            SnapshotHolderImpersonatingDecorator.ReaderDecoratorCreationPolicyBinder.Register(
                ContextCreationPolicyFactory.Create<ISnapshotReader, object[]>(
                    context =>
                    {
                        Throw.IfCountNotEqual(context, 2, LogMessages.TemplateMethodParameterTypeNotValidError);

                        Throw.IfNotOfTypeElseConvert(context[0], LogMessages.TemplateMethodParameterTypeNotValidError, out ISnapshotReader reader);
                        Throw.IfNotOfTypeElseConvert(context[1], LogMessages.TemplateMethodParameterTypeNotValidError,
                            out ICreationPolicy<ImpersonationToken> impersonationTokenCreationPolicy);

                        ISnapshotReader result = CreateSnapshotReaderImpersonationDecorator(reader, impersonationTokenCreationPolicy);

                        return result;
                    }
                    )
                );
        }

        #endregion // Internal Methods

        #region Private Methods

        /// <summary>
        /// The path string itself is the cache key, so two different strings for the same folder
        /// produce separate readers.
        /// </summary>
        private static ISnapshotReader CreateSnapshotReader(string snapshotPath)
        {
            IContextCreationPolicy<ISnapshotReader, string> policy = GetSnapshotReaderCreationPolicy();

            string key = snapshotPath;

            ISnapshotReader result = policy.Create(key);

            return result;
        }

        /// <summary>
        /// A new proxy and path resolver are built on each call; caching is done by the policy that
        /// calls this method.
        /// </summary>
        private static ISnapshotReader CreateSnapshotReaderProxy(string snapshotPath)
        {
            IPathResolver pathResolver = CreatePathResolverArchive();

            ISnapshotReader result = new SnapshotReaderVersionProxy(snapshotPath, pathResolver, CreateSnapshotReaderVersionFactory());

            return result;
        }

        private static IContextCreationPolicy<ISnapshotReader, Version, string, IPathResolver, ILockPolicy> CreateSnapshotReaderVersionFactory()
        {
            return new SnapshotReaderFactory();
        }

        /// <summary>
        /// Layers from inner to outer: an adapter holding the factory method, a cache keyed by
        /// path, a reference-count decorator, and a thread-safe decorator guarded by policyLock;
        /// the adapter returned here calls GetOrCreate on that stack.
        /// </summary>
        private static IContextCreationPolicy<ISnapshotReader, string> CreateSnapshotReaderCreationPolicy()
        {
            // The factory method starts as null because the method assigned below needs the
            // reference-count decorator and the lock, which are themselves built on top of this
            // adapter.
            ContextCreationPolicyAdapter<ISnapshotReader, string> baseCreationPolicy = new ContextCreationPolicyAdapter<ISnapshotReader, string>(
                (Func<string, ISnapshotReader>)null
                );

            IContextFactory<ISnapshotReader, string> baseContextFactoryCache = new ContextFactoryCache<ISnapshotReader, string>(
                baseCreationPolicy
                );

            ContextFactoryReferenceCountDecorator<ISnapshotReader, string> contextFactoryReferenceCountDecorator = new ContextFactoryReferenceCountDecorator<ISnapshotReader, string>(
                baseContextFactoryCache
                );

            // The same lock guards GetOrCreate through the thread-safe decorator and also the
            // disposal callback below, so a release cannot interleave with a lookup of the same
            // path.
            MonitorResourceLock policyLock = new MonitorResourceLock();

            ContextFactoryThreadSafeDecorator<ISnapshotReader, string> contextFactoryThreadSafeDecorator = new ContextFactoryThreadSafeDecorator<ISnapshotReader, string>(
                contextFactoryReferenceCountDecorator,
                policyLock
                );

            // Called through the cache to build the reader for a path; the reader is wrapped in a
            // proxy whose disposal is redirected to DisposeProxy, which only releases a reference.
            baseCreationPolicy.FactoryMethod = key =>
            {
                ISnapshotReader reader = CreateSnapshotReaderProxy(key);
                ISnapshotReader result = new SnapshotReaderProxy(
                    reader
                    )
                {
                    DisposeProxy = disposed =>
                    {
                        using (AutoLock autoLock = new AutoLock(policyLock))
                        {
                            // If the key is no longer tracked, nothing happens, so a late disposal
                            // does not dispose the reader a second time.
                            if (contextFactoryReferenceCountDecorator.GetExisting().Keys.Contains(key))
                            {
                                // Delete is called once per disposal, and the reader is disposed
                                // only if the key has left GetExisting afterwards; if Delete
                                // removes one reference per call, two holders of path P keep P
                                // after the first release and the second release disposes the
                                // reader.
                                contextFactoryReferenceCountDecorator.Delete(key);

                                if (!contextFactoryReferenceCountDecorator.GetExisting().Keys.Contains(key))
                                {
                                    disposed.Dispose();
                                }
                            }
                        }
                    }
                };

                return result;
            };

            ContextCreationPolicyAdapter<ISnapshotReader, string> policy = new ContextCreationPolicyAdapter<ISnapshotReader, string>(
                key =>
                {
                    // Each request gets a new dispose-once wrapper around the shared cached
                    // reader, so every caller has its own object to dispose.
                    SnapshotReaderDisposeOnceDecorator result = new SnapshotReaderDisposeOnceDecorator(
                        contextFactoryThreadSafeDecorator.GetOrCreate(key)
                        );

                    return result;
                }
            );

            return policy;
        }

        private static IContextCreationPolicy<ISnapshotReader, string> GetSnapshotReaderCreationPolicy()
        {
            return _snapshotReaderCreationPolicy;
        }

        /// <summary>
        /// Creates the folder if needed, opens the archive at once in Create mode, and stacks
        /// SnapshotWriter, archive writer, thread-safe wrapper and cache; the archive writer gets
        /// its own lock, separate from the reader policy's lock.
        /// </summary>
        public static ISnapshotWriter GetNewArchiveSnapshotWriter(string path, string archive)
        {
            IPathResolver archivePathResolver = CreatePathResolverFolder(path);

            Ellavan.Common.Compression.ZipArchiveStream archiveStream = CreateZipArchiveStreamCreate(path, archive);

            ILockPolicy archiveWriterLockPolicy = CreateMonitorResourceLock();

            return new SnapshotWriterCache(new SnapshotWriterThreadSafe(new SnapshotWriterArchive(new SnapshotWriter(archivePathResolver, true), archivePathResolver, archiveStream, archiveWriterLockPolicy, archive)));
        }

        public static ISnapshotWriter GetExistingArchiveWriter(string path, string archive)
        {
            IPathResolver archivePathResolver = CreatePathResolverFolder(path);

            // The stream is opened in Update mode, and the folder created, only when this policy
            // is invoked, not when the writer is built.
            ICreationPolicy<ZipArchiveStream> archiveStreamCreationPolicy = CreationPolicyFactory.Create<ZipArchiveStream>(() => CreateZipArchiveStreamOpen(path, archive));

            // Unlike the new-archive writer, SnapshotWriter gets false here, and the archive
            // decorator receives a copy buffer size and the stream policy instead of an open
            // stream.
            SnapshotWriterArchiveOnRootObjectDispose snapshotWriterArchiveOnRootObjectDispose = new SnapshotWriterArchiveOnRootObjectDispose(new SnapshotWriter(archivePathResolver, false), Ellavan.Spa.Common.Sit.Snapshot.Writer.Helper.CopyToArchiveBufferSize, archive, archivePathResolver, archiveStreamCreationPolicy);
            SnapshotWriterThreadSafe snapshotWriterThreadSafe = new SnapshotWriterThreadSafe(snapshotWriterArchiveOnRootObjectDispose);
            SnapshotWriterCache snapshotWriterCache = new SnapshotWriterCache(snapshotWriterThreadSafe);

            return snapshotWriterCache;
        }

        private static ISnapshotReader CreateSnapshotReaderImpersonationDecorator(ISnapshotReader reader, ICreationPolicy<ImpersonationToken> impersonationTokenCreationPolicy)
        {
            return new SnapshotReaderImpersonationDecorator(
                                reader,
                                impersonationTokenCreationPolicy
                                );
        }
        #endregion // Private Methods

        #region Private Creation Methods

        private static IPathResolver CreatePathResolverArchive()
        {
            return new PathResolverArchive();
        }

        private static IPathResolver CreatePathResolverFolder(string path)
        {
            return new PathResolverFolder(path);
        }

        private static ILockPolicy CreateMonitorResourceLock()
        {
            return new MonitorResourceLock();
        }

        private static ZipArchiveStream CreateZipArchiveStreamCreate(string path, string archive)
        {
            CreateDirectoryPathIfDoesNotExists(path);

            // NOTE: leave the stream open until object is destroyed
            return new ZipArchiveStream(archive, CompressionMode.Create, true);
        }

        private static ZipArchiveStream CreateZipArchiveStreamOpen(string path, string archive)
        {
            CreateDirectoryPathIfDoesNotExists(path);

            // NOTE: leave the stream open until object is destroyed
            var result = new ZipArchiveStream(archive, CompressionMode.Update, true);

            return result;
        }

        /// <summary>
        /// Directory.CreateDirectory also creates any missing parent folders of path.
        /// </summary>
        private static void CreateDirectoryPathIfDoesNotExists(string path)
        {
            if (!Directory.Exists(path))
            {
                DirectoryInfo text = Directory.CreateDirectory(path);
            }
        }

        #endregion // Private Creation Methods
    }
}
