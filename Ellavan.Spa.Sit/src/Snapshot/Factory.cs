/*
 * Builds and registers the snapshot readers and writers for both uncompressed directories and
 * compressed archives, layering proxies, caches, reference counting and locks around the base
 * reader and writer. RegisterSnapshotCreationPolicy hands three object[]-based policies to the
 * path snapshot holder and the impersonating decorator, and each one unpacks its arguments before
 * calling the matching public factory method. Compressed readers all pass through one static,
 * lock-guarded, reference-counted cache keyed by archive path. Because of that cache, callers
 * asking for the same archive share one underlying reader, and it is disposed only when the last
 * of them is released.
 */
using Ellavan.Common.Compression;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.ContextFactory;
using Ellavan.Spa.Common.Impersonation;
using Ellavan.Spa.Common.Sit.Catalog.Decorator;
using Ellavan.Spa.Common.Sit.Catalog.SnapshotHolder;
using Ellavan.Spa.Sit.Snapshot.PathResolver;
using Ellavan.Spa.Sit.Snapshot.Reader;
using Ellavan.Spa.Sit.Snapshot.Reader.ObsoleteConverter;
using Ellavan.Spa.Sit.Snapshot.Writer;
using System;
using System.IO;
namespace Ellavan.Spa.Sit.Snapshot
{
    /// <summary>
    /// Next generation factory to be called by IoC container.
    /// </summary>
    internal static class Factory
    {
        /// <summary>
        /// Built once, when the class is first used, so every call to GetCompressedSnapshotReader
        /// shares this cache and its lock for the life of the process.
        /// </summary>
        private static readonly IContextCreationPolicy<ISnapshotReader, string> GzipAndObsoleteCachedSnapshotReaderCreationPolicy = CreateGzipAndObsoleteCachedSnapshotReaderCreationPolicy();

        public static void RegisterSnapshotCreationPolicy()
        {
            // All three registrations are independent; each binds into its own holder or decorator
            // binder.
            RegisterSnapshotReaderCreationPolicy();
            RegisterSnapshotWriterCreationPolicy();
            RegisterDecoratorCreationPolicy();
        }

        public static ISnapshotReader GetUncompressedSnapshotReader(string snapshotDirPath)
        {
            return new SnapshotReader(GetPathResolver_Uncompressed(snapshotDirPath));
        }

        public static ISnapshotReader GetCompressedSnapshotReader(string archiveFilePath)
        {
            // Repeated calls with the same path return wrappers around the one cached reader
            // rather than opening the archive again.
            return GetGzipAndObsoleteCachedSnapshotReaderCreationPolicy().Create(archiveFilePath);
        }

        /// <summary>
        /// Register reader creation policy in s-h.
        /// </summary>
        private static void RegisterSnapshotReaderCreationPolicy()
        {
            var policy = ContextCreationPolicyFactory.Create<ISnapshotReader, object[]>(snapshotModelFactoryArguments =>
            {
                // The holder passes its arguments as an object array; exactly one element, the
                // archive path, is accepted here.
                Throw.IfCountNotEqual(snapshotModelFactoryArguments, 1, "snapshotModelFactoryArguments");

                string compressedSnapshotPath;
                Throw.IfNotOfTypeElseConvert(snapshotModelFactoryArguments[0], "snapshot file path", out compressedSnapshotPath);

                return GetCompressedSnapshotReader(compressedSnapshotPath);
            });

            // The holder's binder takes 055's ICreationPolicy (context first); the policy is handed
            // over through its Create.
            PathSnapshotHolder.ReaderCreationPolicy.Register(new FunctionCreationPolicy<object[], ISnapshotReader>(policy.Create));
        }

        /// <summary>
        /// Create creation policy to get obsolete snapshot reader with cache decorators.
        /// </summary>
        /// <returns>Creation policy</returns>
        private static IContextCreationPolicy<ISnapshotReader, string> CreateGzipAndObsoleteCachedSnapshotReaderCreationPolicy()
        {
            // One lock is shared by the thread-safe decorator and the dispose callback below, so a
            // lookup and a release for the same path cannot interleave.
            var syncRoot = new MonitorResourceLock();
            // The adapter starts with a null factory method because the reader it creates must
            // call back into the reference-counted decorator, which only exists once this adapter
            // has been wrapped; the method is assigned further down.
            var policy_GzipAndObsolete = new ContextCreationPolicyAdapter<ISnapshotReader, string>((Func<string, ISnapshotReader>)null);
            var cachePolicy_ObsoleteAndGzip = new ContextFactoryCache<ISnapshotReader, string>(policy_GzipAndObsolete);
            var cachePolicy_ObsoleteAndGzip_ReferenceCounted = new ContextFactoryReferenceCountDecorator<ISnapshotReader, string>(cachePolicy_ObsoleteAndGzip);
            var cachePolicy_ObsoleteAndGzip_ThreadSafe = new ContextFactoryThreadSafeDecorator<ISnapshotReader, string>(cachePolicy_ObsoleteAndGzip_ReferenceCounted, syncRoot);

            // Every reader created on a cache miss is the archive proxy wrapped in a
            // SnapshotReaderProxy whose dispose is redirected through the cache instead of closing
            // the archive directly.
            policy_GzipAndObsolete.FactoryMethod = archiveFilePath => new SnapshotReaderProxy(SnapshotReaderZipArchiveProxy(archiveFilePath))
            {
                DisposeProxy = snapshotReader =>
                {
                    using (new AutoLock(syncRoot))
                    {
                        // A path no longer held by the cache has already been released, so nothing
                        // more is done for it.
                        if (cachePolicy_ObsoleteAndGzip_ReferenceCounted.GetExisting().Keys.Contains(archiveFilePath))
                        {
                            cachePolicy_ObsoleteAndGzip_ReferenceCounted.Delete(archiveFilePath);
                            // The underlying reader is disposed only if the path is gone after
                            // Delete; while other holders remain, the entry survives and the
                            // reader stays open.
                            if (!cachePolicy_ObsoleteAndGzip_ReferenceCounted.GetExisting().Keys.Contains(archiveFilePath))
                            {
                                snapshotReader.Dispose();
                            }
                        }
                    }
                },
            };

            // Each caller gets its own SnapshotReaderDisposeOnceDecorator around the shared cached
            // reader.
            return new ContextCreationPolicyAdapter<ISnapshotReader, string>(archiveFilePath => new SnapshotReaderDisposeOnceDecorator(cachePolicy_ObsoleteAndGzip_ThreadSafe.GetOrCreate(archiveFilePath)));
        }

        /// <summary>
        /// Get an ISnapshotReader over the archive that also reads obsolete snapshot formats.
        /// </summary>
        private static ISnapshotReader SnapshotReaderZipArchiveProxy(string archiveFilePath)
        {
            // The compressed resolver takes no path; the archive path goes straight to the proxy.
            // CS0618 is suppressed because the proxy construction uses members marked Obsolete.
            var pathResolver = GetPathResolver_Compressed();

            //Return the decorated reader
#pragma warning disable CS0618
            return new SnapshotReaderZipArchiveProxy(archiveFilePath, pathResolver, new SnapshotReaderFactory());
#pragma warning restore CS0618
        }

        /// <summary>
        /// Returns the creation policy to get ISnapshotReader.
        /// </summary>
        /// <returns>The creation policy.</returns>
        private static IContextCreationPolicy<ISnapshotReader, string> GetGzipAndObsoleteCachedSnapshotReaderCreationPolicy()
        {
            return GzipAndObsoleteCachedSnapshotReaderCreationPolicy;
        }

        /// <summary>
        /// Get uncompressed snapshot writer.
        /// </summary>
        /// <param name="snapshotDirPath">SHD dir path</param>
        /// <returns>SHD writer</returns>
        public static ISnapshotWriter GetUncompressedSnapshotWriter(string snapshotDirPath)
        {
            // The thread-safe layer sits inside the cache layer, so the cache is the outermost
            // object callers reach.
            return new SnapshotWriterCache(new SnapshotWriterThreadSafe(new SnapshotWriter(GetPathResolver_Uncompressed(snapshotDirPath))));
        }

        /// <summary>
        /// Get an XML-based Compressed SHD writer.
        /// </summary>
        public static ISnapshotWriter GetCompressedSnapshotWriter(string archiveFilePath)
        {
            var pathResolver = GetPathResolver_Compressed();
            // Unlike the reader cache, each compressed writer gets a lock of its own, shared with
            // nobody.
            var syncRoot = new MonitorResourceLock();

            //Return the decorated writer
            return new SnapshotWriterZipArchive(archiveFilePath, pathResolver, syncRoot);
        }

        /// <summary>
        /// Get a XML-based Compressed SHD writer and copy existing SHD.
        /// To copy existing SHD to target SHD, call <see cref="ISnapshotWriter.Dispose"/> in the end of usage of snapshot writer.
        /// </summary>
        /// <param name="archiveFilePath">Target archive path</param>
        /// <param name="existingSnapshotArchiveFilePath">Archive path to existing SHD</param>
        public static ISnapshotWriter GetCompressedSnapshotWriter(string archiveFilePath, string existingSnapshotArchiveFilePath)
        {
            // The target path is used as a directory here: the uncompressed resolver addresses it,
            // and GetSourceArchiveStream creates it before the source archive is opened.
            var targetPathResolver = GetPathResolver_Uncompressed(archiveFilePath);
            var sourceArchiveStream = GetSourceArchiveStream(archiveFilePath, existingSnapshotArchiveFilePath);
            var syncRoot = new MonitorResourceLock();
            var targetSnapshotWriter = new SnapshotWriterArchive(new SnapshotWriter(targetPathResolver), targetPathResolver, sourceArchiveStream, syncRoot, existingSnapshotArchiveFilePath);
            // Wrapped in the same thread-safe and cache layers as the uncompressed writer.
            return new SnapshotWriterCache(new SnapshotWriterThreadSafe(targetSnapshotWriter));
        }

        private static void RegisterSnapshotWriterCreationPolicy()
        {
            // Registration goes through the public wrapper so the holder and reflection-based
            // callers unpack arguments the same way.
            var policy = ContextCreationPolicyFactory.Create<ISnapshotWriter, object[]>(GetCompressedSnapshotWriterWrapper);
            PathSnapshotHolder.WriterCreationPolicy.Register(new FunctionCreationPolicy<object[], ISnapshotWriter>(policy.Create));
        }

        /// <summary>
        /// This method should only by IoC container or a Reflection based factory.
        /// </summary>
        /// <param name="modelFactoryArguments"> Array must have exactly one argument. This is the path to the archive.</param>
        public static ISnapshotWriter GetCompressedSnapshotWriterWrapper(object[] modelFactoryArguments)
        {
            // A count other than one is rejected through the Throw helpers before the element is
            // read.
            Throw.IfCountNotEqual(modelFactoryArguments, 1, "modelFactoryArguments");

            string archiveFilePath;
            Throw.IfNotOfTypeElseConvert(modelFactoryArguments[0], "snapshot file path", out archiveFilePath);

            return GetCompressedSnapshotWriter(archiveFilePath);
        }

        private static ZipArchiveStream GetSourceArchiveStream(string targetArchiveFilePath, string sourceArchiveFilePath)
        {
            // The target directory must exist before the source stream and the writer built on it
            // are used.
            CreateTargetDirRecursively(targetArchiveFilePath);
            // The source archive is opened with CompressionMode.CompressAddInZip; the stream is
            // handed to SnapshotWriterArchive, which copies from it.
            return new ZipArchiveStream(sourceArchiveFilePath, CompressionMode.CompressAddInZip, true);
        }

        private static void CreateTargetDirRecursively(string filePath)
        {
            var dirPath = filePath;
            // Directory.CreateDirectory also creates any missing parent directories, so one call
            // covers nested paths.
            if (!Directory.Exists(dirPath))
            {
                Directory.CreateDirectory(dirPath);
            }
        }

        /// <summary>
        /// Decorates ISnapshotReader with impersonation.
        /// </summary>
        /// <param name="snapshotReader">The snapshot reader to decorate.</param>
        /// <param name="impersonationTokenCreationPolicy">The creation policy of impersonation token.</param>
        /// <returns>Decorated ISnapshotReader instance.</returns>
        public static ISnapshotReader DecorateSnapshotReader(ISnapshotReader snapshotReader, ICreationPolicy<ImpersonationToken> impersonationTokenCreationPolicy)
        {
            // Adds impersonation around any reader, whether compressed or not; the token policy is
            // passed through unchanged.
            return new SnapshotReaderImpersonationDecorator(snapshotReader, impersonationTokenCreationPolicy);
        }

        private static void RegisterDecoratorCreationPolicy()
        {
            var policy = ContextCreationPolicyFactory.Create<ISnapshotReader, object[]>(snapshotModelFactoryArguments =>
            {
                // This binder passes two elements, in order: the reader to decorate, then the
                // impersonation token creation policy.
                Throw.IfCountNotEqual(snapshotModelFactoryArguments, 2, "snapshotModelFactoryArguments");

                ISnapshotReader snapshotReader;
                Throw.IfNotOfTypeElseConvert(snapshotModelFactoryArguments[0], "snapshotReader", out snapshotReader);

                ICreationPolicy<ImpersonationToken> impersonationTokenCreationPolicy;
                Throw.IfNotOfTypeElseConvert(snapshotModelFactoryArguments[1], "impersonationTokenCreationPolicy", out impersonationTokenCreationPolicy);

                return DecorateSnapshotReader(snapshotReader, impersonationTokenCreationPolicy);
            });

            // Bound into the impersonating holder's decorator binder rather than the path holder
            // used by the other two registrations.
            SnapshotHolderImpersonatingDecorator.ReaderDecoratorCreationPolicyBinder.Register(new FunctionCreationPolicy<object[], ISnapshotReader>(policy.Create));
        }

        private static IPathResolver GetPathResolver_Compressed()
        {
            // A new resolver is made on each call; nothing here caches resolvers.
            return new CompressedPathResolver();
        }

        private static IPathResolver GetPathResolver_Uncompressed(string snapshotDir)
        {
            // The directory is fixed when the resolver is built, so each snapshot directory needs
            // its own resolver.
            return new UncompressedPathResolver(snapshotDir);
        }
    }
}
