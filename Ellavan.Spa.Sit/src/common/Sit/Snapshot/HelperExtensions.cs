// The snapshot file helpers of 143 (Snapshot/Reader/Helper.cs, Snapshot/Writer/Helper.cs) are
// called by this part's readers and writers as extension methods (path.GetEnumerable(...),
// consumer.DecorateArchive(...)), but stand in 143 without `this` (nothing in 143 calls them).
// These forward to them under the form their callers use, in the namespaces the callers import.
// Should 143's helpers get their `this` back, these go.
using System;
using System.Collections.Generic;
using System.IO;
using Ellavan.Common.Compression;

namespace Ellavan.Spa.Common.Sit.Snapshot.Reader
{
    internal static class HelperExtensions
    {
        public static IProvider<T> Decorate<T>(this IProvider<T> provider, ICreationPolicy<ImpersonationToken> impersonationPolicy)
            => Helper.Decorate(provider, impersonationPolicy);

        public static IEnumerable<T> Decorate<T>(this IEnumerable<T> enumerable, ICreationPolicy<ImpersonationToken> impersonationPolicy)
            => Helper.Decorate(enumerable, impersonationPolicy);

        public static IEnumerable<T> GetEnumerable<T>(this string filePath, Func<string, T> transformer)
            => Helper.GetEnumerable(filePath, transformer);

        public static IEnumerable<T> GetZipArchiveEnumerable<T>(this string filePath, Ellavan.Spa.Common.IContextCreationPolicy<StreamReader, string> streamCreationPolicy, Func<string, T> transformer)
            => Helper.GetZipArchiveEnumerable(filePath, streamCreationPolicy, transformer);
    }
}

namespace Ellavan.Spa.Common.Sit.Snapshot.Writer
{
    internal static class HelperExtensions
    {
        public static IDisposableConsumer<T> GetDisposableConsumer<T>(this string filePath, Func<T, string> transformer)
            => Helper.GetDisposableConsumer(filePath, transformer);

        public static IDisposableConsumer<T> DecorateArchive<T>(this IDisposableConsumer<T> consumer, string filePath, ZipArchiveStream archiveStream, ILockPolicy lockPolicy, string writerConsumerName)
            => Helper.DecorateArchive(consumer, filePath, archiveStream, lockPolicy, writerConsumerName);
    }
}
