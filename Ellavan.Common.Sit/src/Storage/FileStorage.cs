/*
 * Stores one object as indented XML using DataContractSerializer, with the extra known types
 * passed in for members of derived types. Streams come from a ReliableFileStreamCreator for the
 * file name, which gives no read stream when the file is absent; in that case Load falls back to
 * the creation policy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;
using Ellavan.Common.Sit.CreationPolicy;
using Ellavan.Common.Sit.IO;
using Ellavan.Common.Sit.PersistentDictionary;
using Ellavan.Common.Sit.StreamCreator;

namespace Ellavan.Common.Sit.Storage
{
    public class FileStorage<T> : IStorage<T>
        where T : class
    {
        private readonly IStreamCreator streamCreator;
        private readonly ICreationPolicy<T> creationPolicy;
        private readonly DataContractSerializer serializer;

        public FileStorage(
            string filename,
            IFileOperators fileOperators,
            IEnumerable<Type> knownTypes,
            ICreationPolicy<T> creationPolicy)
        {
            this.creationPolicy = creationPolicy ?? throw new ArgumentNullException(nameof(creationPolicy));
            this.streamCreator = new ReliableFileStreamCreator(filename, fileOperators);
            this.serializer = new DataContractSerializer(typeof(T), knownTypes);
        }

        public T Load()
        {
            using (Stream fileStream = streamCreator.OpenRead())
            {
                // A using block accepts a null stream, so the missing-file case reaches this check
                // without throwing.
                if (fileStream == null)
                    return creationPolicy.Create();

                // If the file holds an object that is not a T, the cast yields null rather than
                // throwing.
                return serializer.ReadObject(fileStream) as T;
            }
        }

        public void Save(T instance)
        {
            // The writer is disposed before the stream, so its buffered XML is flushed before the
            // stream is closed.
            using (Stream fileStream = streamCreator.OpenWrite())
            using (XmlWriter writer = XmlWriter.Create(fileStream, new XmlWriterSettings { Indent = true }))
            {
                serializer.WriteStartObject(writer, instance);

                // The serializer declares the instance prefix on the root itself; declaring it here
                // as well made Mono's serializer write the attribute twice and fail.
                serializer.WriteObjectContent(writer, instance);

                serializer.WriteEndObject(writer);
            }
        }
    }
}
