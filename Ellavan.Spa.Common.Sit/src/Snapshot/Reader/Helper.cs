/*
 * Builds the reading side of snapshots. GetEnumerable and GetZipArchiveEnumerable return
 * CreationPolicyEnumerable objects holding a factory that builds a new CsvFileReader on each call.
 * Each reader's text source comes from a creation policy: either File.OpenText on a path, or a
 * StreamReader that a context creation policy produces for the path. Other helpers wrap providers
 * and enumerables with impersonation decorators, and wrap a stream policy so that the first line
 * of each stream is dropped as a header.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Security.Principal;
using Ellavan.Spa.Common.Collections;
using Ellavan.Spa.Common.Impersonation;
using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Common.Sit.Snapshot.CSV;
using Ellavan.Spa.Core.Common;

namespace Ellavan.Spa.Common.Sit.Snapshot.Reader
{
    //
    // Factory methods for reader part
    ////
    internal static class Helper
    {
        public static IProvider<T> Decorate<T>(IProvider<T> provider, ICreationPolicy<ImpersonationToken> impersonationPolicy)
        {
            return new ImpersonableProvider<T>(provider, impersonationPolicy);
        }

        public static IEnumerable<T> Decorate<T>(IEnumerable<T> enumerable, ICreationPolicy<ImpersonationToken> impersonationPolicy)
        {
            return new EnumerableImpersonationDecorator<T>(enumerable, impersonationPolicy);
        }

        public static IContextCreationPolicy<StreamReader, string> DecorateStreamCreationPolicyWithHeaderDiscarding(IContextCreationPolicy<StreamReader, string> creationPolicy)
        {
            return ContextCreationPolicyFactory.Create<StreamReader, string>((file) =>
            {
                // The first line of each new reader is read and thrown away before the reader is
                // handed out, so the consumer's first ReadLine returns the first data line. A
                // stream with no lines just returns null again afterwards.
                using (var creationCloser = new ResourceWrapper<StreamReader>(creationPolicy.Create(file), true))
                {
                    // Skip Header
                    creationCloser.Get().ReadLine();

                    return creationCloser.Detach();
                }
            });
        }

        ////
        // Decorated Methods
        //
        
        public static IEnumerable<T> GetEnumerable<T>(string filePath, Func<string, T> transformer)
        {
            // Existence is checked once, when the enumerable is built, not on each enumeration. A
            // missing file gives an empty sequence. A file that disappears later makes
            // File.OpenText throw on the first MoveNext.
            if (!File.Exists(filePath))
            {
                return Enumerable.Empty<T>();
            }
            
            IEnumerable<T> enumerable =
                new CreationPolicyEnumerable<T>(() => GetEnumerator(filePath, transformer));
                
            return enumerable;
        }
        
        private static IEnumerator<T> GetEnumerator<T>(string filePath, Func<string,T> transformer)
        {
            var creationPolicy = GetCreationPolicy(filePath);

            return new CsvFileReader<T>(transformer, creationPolicy);
        }

        private static ICreationPolicy<TextReader> GetCreationPolicy(string filePath)
        {
            // Each invocation opens a new reader, so every enumerator reads the file from its
            // start.
            return new CreationPolicyAdapter<TextReader>(() => File.OpenText(filePath));
        }
        
        public static IEnumerable<T> GetZipArchiveEnumerable<T>(string filePath, IContextCreationPolicy<StreamReader, string> streamCreationPolicy, Func<string, T> transformer)
        {
            // Unlike GetEnumerable, there is no existence check here; what happens for a missing
            // path is left to the stream creation policy.
            IEnumerable<T> enumerable = 
                new CreationPolicyEnumerable<T>(() => GetEnumerator(filePath,  streamCreationPolicy, transformer));
                
            return enumerable;
        }

        private static IEnumerator<T> GetEnumerator<T>(string filePath, IContextCreationPolicy<StreamReader, string> streamCreationPolicy, Func<string,T> transformer)
        {
            var creationPolicy = GetCreationPolicy(filePath, streamCreationPolicy);

            return new CsvFileReader<T>(transformer, creationPolicy);
        }

        private static ICreationPolicy<TextReader> GetCreationPolicy(string filePath, IContextCreationPolicy<StreamReader, string> streamCreationPolicy)
        {
            // The StreamReader from the context policy is returned as the TextReader, with the
            // file path as the context.
            return new CreationPolicyAdapter<TextReader>(() => streamCreationPolicy.Create(filePath));
        }
    }
}
