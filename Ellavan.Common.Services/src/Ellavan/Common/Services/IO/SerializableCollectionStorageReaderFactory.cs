using System;
using System.IO;
using System.Runtime.Serialization;
using System.Threading;

namespace Ellavan.Common.Services.IO
{
    /// <summary>
    /// Missing from the tree; written from its callers (the summary workflows of 102, 006, 017 and
    /// 113 hand CreateRetryBinaryReader to SortedDumpsCompletedAuditDataProvider). Opens a binary
    /// dump for reading; a dump still held by its writer is retried a few times before the
    /// IOException goes to the caller.
    /// </summary>
    public static class SerializableCollectionStorageReaderFactory<T>
    {
        private const int RetryCount = 3;
        private static readonly TimeSpan RetryDelay = TimeSpan.FromSeconds(1);

        /// <summary>
        /// Opens the dump once, with the default binder (101's change enumerator).
        /// </summary>
        public static IPositionalCollectionReader<T> CreateBinaryReader(string fileName)
        {
            return new SerializablePositionalCollectionReader<T>(fileName, new BinarySerializer<T>());
        }

        public static IPositionalCollectionReader<T> CreateRetryBinaryReader(string fileName, SerializationBinder binder)
        {
            var serializer = binder == null ? new BinarySerializer<T>() : new BinarySerializer<T>(binder);
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    return new SerializablePositionalCollectionReader<T>(fileName, serializer);
                }
                catch (IOException e) when (attempt < RetryCount && !(e is FileNotFoundException) && !(e is DirectoryNotFoundException))
                {
                    System.Diagnostics.Trace.TraceWarning("Failed to open '{0}' (attempt {1}): {2}", fileName, attempt, e.Message);
                    Thread.Sleep(RetryDelay);
                }
            }
        }
    }
}
