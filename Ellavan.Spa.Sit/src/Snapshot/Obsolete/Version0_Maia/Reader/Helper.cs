/*
 * Builds CSV-backed sequences from either a plain file path or an archive entry path, and wraps
 * providers or sequences with impersonation. Both routes end in a CsvFileReader whose text reader
 * comes from a CreationPolicyAdapter lambda: File.OpenText for files, or a StreamReader over the
 * policy's stream for archive entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Collections;
using Ellavan.Spa.Common.Impersonation;
using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Common.Sit.Snapshot.CSV;

namespace Ellavan.Spa.Sit.Snapshot.Obsolete.Version0_Maia.Reader
{
    internal static class Helper
    {
        /// <summary>
        /// Wraps the provider in ImpersonableProvider, which is given the token policy.
        /// </summary>
        public static IProvider<T> Decorate<T>(this IProvider<T> provider, ICreationPolicy<ImpersonationToken> policy)
        {
            return new ImpersonableProvider<T>(provider, policy);
        }

        /// <summary>
        /// The sequence counterpart of the provider overload: it wraps the enumerable in
        /// EnumerableImpersonationDecorator, which is given the same kind of token policy.
        /// </summary>
        public static IEnumerable<T> Decorate<T>(this IEnumerable<T> enumerable, ICreationPolicy<ImpersonationToken> policy)
        {
            return new EnumerableImpersonationDecorator<T>(enumerable, policy);
        }

        public static IEnumerable<T> GetEnumerable<T>(this string path, Func<string, T> factory)
        {
            // Existence is checked only once, when this method runs. A file missing at that point
            // gives an empty sequence, while a file removed afterwards makes File.OpenText throw
            // FileNotFoundException once the reader opens it.
            if (!File.Exists(path))
                return Enumerable.Empty<T>();

            return new CreationPolicyEnumerable<T>(() => GetEnumerator(path, factory));
        }
        private static IEnumerator<T> GetEnumerator<T>(string path, Func<string, T> factory)
        {
            return new CsvFileReader<T>(factory, GetPolicy(path));
        }

        private static ICreationPolicy<System.IO.TextReader> GetPolicy(string path)
        {
            return new CreationPolicyAdapter<System.IO.TextReader>(() => System.IO.File.OpenText(path));
        }

        public static IEnumerable<T> GetZipArchiveEnumerable<T>(this string path, IContextCreationPolicy<System.IO.Stream,string> policy, Func<string, T> factory)
        {
            // Unlike GetEnumerable, this does no existence check, so how a missing entry behaves
            // depends on policy.Create.
            return new CreationPolicyEnumerable<T>(() => GetEnumerator(path, policy, factory));
        }
        private static IEnumerator<T> GetEnumerator<T>(string path, IContextCreationPolicy<System.IO.Stream, string> policy, Func<string, T> factory)
        {
            return new CsvFileReader<T>(factory, GetPolicy(path, policy));
        }

        private static ICreationPolicy<System.IO.TextReader> GetPolicy(string path, IContextCreationPolicy<System.IO.Stream, string> policy)
        {
            return new CreationPolicyAdapter<System.IO.TextReader>(() => GetReader(path, policy));
        }

        private static System.IO.TextReader GetReader(string path, IContextCreationPolicy<System.IO.Stream, string> policy)
        {
            // StreamReader(Stream) detects the encoding from a byte-order mark and falls back to
            // UTF-8; disposing it also closes the stream it wraps.
            return new System.IO.StreamReader(policy.Create(path));
        }
    }
}
