/*
 * Builds the writing side of snapshots, with every consumer based on CsvFileWriter. Lines go
 * either to a new file (optionally with a header line) or to a TextWriter over a stream that a
 * context policy creates for the path. DecorateArchive adds a step that runs after the consumer is
 * disposed: if the file exists, it is copied into a shared zip archive stream. The copy happens
 * under a lock, as an entry named from the file's parent folder and file name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Principal;
using Common.Logging;
using Ellavan.Spa.Common.Consumer;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Sit.Snapshot.CSV;
using Ellavan.Common.Compression;

namespace Ellavan.Spa.Common.Sit.Snapshot.Writer
{
    //
    // Factory methods for writer part
    //
    internal static class Helper
    {
        /// <summary>
        /// Buffer size used by StreamUtils.CopyTo when copying a file into the archive, exposed
        /// through CopyToArchiveBufferSize.
        /// </summary>
        private static readonly int _copyToArchiveBufferSize = 4096;

        private static ILog log = LogManager.GetCurrentClassLogger();
        
        //
        // Decorated methods
        //

        public static IDisposableConsumer<T> GetDisposableConsumer<T>(string filePath, Func<T, string> transformer)
        {
            ICreationPolicy<TextWriter> creationPolicy = GetCreationPolicy(filePath);

            return new CsvFileWriter<T>(transformer, creationPolicy);
        } 

        public static IDisposableConsumer<T> GetDisposableConsumerWithHeader<T>(string filePath, Func<T, string> transformer, string header)
        {
            // The header goes in when the writer is created, which is on the first Put, so a
            // consumer that never receives a Put writes neither a file nor a header.
            ICreationPolicy<TextWriter> creationPolicy = DecorateStreamCreationPolicyWithHeaderWriting(GetCreationPolicy(filePath), header);
            return new CsvFileWriter<T>(transformer, creationPolicy);
        }

        private static ICreationPolicy<TextWriter> GetCreationPolicy(string filePath)
        {
            // The check runs when the consumer is built. File.CreateText runs later, on the first
            // Put, and overwrites any file that appears in between.
            if (File.Exists(filePath))
            {
                throw new InvalidOperationException("File exists. Path: " + filePath);
            }

            return new CreationPolicyAdapter<TextWriter>(() => File.CreateText(filePath));
        }

        //
        // Decorate with zip support
        //
        public static IDisposableConsumer<T> DecorateArchive<T>(IDisposableConsumer<T> consumer, string filePath, ZipArchiveStream archiveStream, ILockPolicy lockPolicy, string writerConsumerName)
        {
            bool isEntryCreated = false;
           
            var decoratedConsumer = new DisposableConsumerDecorator<T>(consumer);
          
            // Set as the after-dispose step so that the copy reads the file only after the
            // consumer, whose writer flushes and closes on Dispose, has been disposed.
            decoratedConsumer.AfterDisposeDecorator = () =>
            {
                // The file is created on the first Put, so it exists only if items were written.
                isEntryCreated = File.Exists(filePath);
                if (isEntryCreated)
                {
                    CopyFileToArchive(filePath, archiveStream, lockPolicy, writerConsumerName);
                }
            };
            
            return decoratedConsumer;
        }

        public static void CopyFileToArchive(string filePath, ZipArchiveStream archiveStream, ILockPolicy lockPolicy, string writerConsumerName)
        {
            // The lock is acquired first and released last, so it is held while the entry is
            // opened, filled and closed. This keeps writers that share one archive stream from
            // interleaving their entries.
            using (var autoLock = new AutoLock(lockPolicy))
            using (Stream fileStream = GetFileReadStream(filePath))
            using (Stream archiveEntryStream = GetArchiveWriteStream(filePath, archiveStream, writerConsumerName))
            {
                StreamUtils.CopyTo(fileStream, archiveEntryStream, CopyToArchiveBufferSize);
            }
        }

        public static Stream GetFileReadStream(string filePath)
        {
            if (!File.Exists(filePath))
            {
                // A missing file yields an empty stream, so the caller still gets an entry, just
                // an empty one.
                return new StreamEmpty();
            }

            return File.OpenRead(filePath);
        }

        public static Stream GetArchiveWriteStream(string filePath, ZipArchiveStream archiveStream, string writerConsumerName)
        {
            string entryName = Path.GetFileName(filePath);
            string entryFilePath = Path.Combine(Path.GetFileName(Path.GetDirectoryName(filePath)), entryName);
            log.DebugFormat("Writer(Name:{0} ) opens archive file for writing with relative path:{1} ", writerConsumerName, entryFilePath);

            archiveStream.PutNextEntry(new ZipArchiveEntry(entryFilePath, false));

            // Returned wrapped because CopyFileToArchive disposes the stream it gets, while the
            // shared archive stream must stay usable for later entries.
            return new StreamNoCloseDecorator(archiveStream);
        }

        public static ICreationPolicy<TextWriter> DecorateStreamCreationPolicyWithHeaderWriting(ICreationPolicy<TextWriter> creationPolicy, string header)
        {
            return CreationPolicyFactory.Create(() =>
                {
                    // Each writer the inner policy creates gets the header as its first line
                    // before the caller sees it.
                    using (var creationCloser = new ResourceWrapper<TextWriter>(creationPolicy.Create(), true))
                    {
                        creationCloser.Get().WriteLine(header);
                        return creationCloser.Detach();
                    }
                });
        }

        public static IDisposableConsumer<T> GetZipArchiveDisposableConsumer<T>(string filePath, IContextCreationPolicy<Stream, string> streamCreationPolicy, Func<T, string> transformer)
        {
            // There is no existence check here, unlike the plain file path; handling of an
            // existing target is left to the stream policy.
            ICreationPolicy<TextWriter> creationPolicy = GetCreationPolicy(filePath, streamCreationPolicy);
            return new CsvFileWriter<T>(transformer, creationPolicy);
        }

        private static ICreationPolicy<TextWriter> GetCreationPolicy(string filePath, IContextCreationPolicy<Stream, string> streamCreationPolicy)
        {
            return new CreationPolicyAdapter<TextWriter>(() => GetStreamWriter(filePath, streamCreationPolicy));
        }

        private static TextWriter GetStreamWriter(string filePath, IContextCreationPolicy<Stream, string> streamCreationPolicy)
        {
            // The StreamWriter is given the policy's stream, and disposing the writer also closes
            // that stream.
            return new StreamWriter(streamCreationPolicy.Create(filePath));
        }

        public static int CopyToArchiveBufferSize
        {
            get 
            {
                return _copyToArchiveBufferSize;
            }
        }
    }
}
