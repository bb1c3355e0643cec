using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace Ellavan.ADA.Common.IO.Serialization
{
    /// <summary>
    /// Written from its subclass LegacyTypeConvertingReader: the records of a file of binary-serialized
    /// objects, read lazily each time the container is enumerated.
    /// </summary>
    public abstract class EnumerableContainer<T> : IEnumerable<T>
    {
        protected EnumerableContainer(SerializationBinder binder, string fileName)
        {
            Binder = binder;
            FileName = fileName;
        }

        protected SerializationBinder Binder { get; private set; }

        protected string FileName { get; private set; }

        public abstract IEnumerator<T> GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// Written from its caller (SerializableStorage.Load): the records that SerializableStorage.Save
    /// appended to the file, in order.
    /// </summary>
    public class SerializableItemReader<T> : EnumerableContainer<T>
    {
        public SerializableItemReader(SerializationBinder binder, string fileName)
            : base(binder, fileName)
        {
        }

        public override IEnumerator<T> GetEnumerator()
        {
            using (var stream = new FileStream(FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                var formatter = new BinaryFormatter();
                if (Binder != null)
                    formatter.Binder = Binder;
                while (stream.Position < stream.Length)
                    yield return (T)formatter.Deserialize(stream);
            }
        }
    }
    /// <summary>
    /// Reads a file of serialized records and gives each as the current type T: a legacy record (type L)
    /// converted, a current one as it is, as LegacyTypeConvertingReader does (LegacySerializableStorage.Load).
    /// </summary>
    public class LegacyStorageReader<T, L> : EnumerableContainer<T>
    {
        private readonly ILegacyTypeConverter<T, L> converter;

        public LegacyStorageReader(SerializationBinder binder, string fileName, ILegacyTypeConverter<T, L> converter)
            : base(binder, fileName)
        {
            this.converter = converter;
        }

        public override IEnumerator<T> GetEnumerator()
        {
            foreach (object item in new SerializableItemReader<object>(Binder, FileName))
                yield return item is L legacy ? converter.Convert(legacy) : (T)item;
        }
    }
}
