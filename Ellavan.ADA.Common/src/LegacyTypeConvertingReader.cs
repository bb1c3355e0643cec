/*
 * Deserializes objects one after another from a binary file and yields each one as T. Instances of
 * the legacy type are first passed through the supplied converter.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

using Ellavan.ADA.Common.IO.Serialization;

/// <summary>
/// Reads serialized objects from a file, converting legacy instances to the current type.
/// </summary>
internal sealed class LegacyTypeConvertingReader<T, TLegacy> : EnumerableContainer<T>
    where T : class
    where TLegacy : class
{
    private ILegacyTypeConverter<T, TLegacy> _Converter;

    public LegacyTypeConvertingReader(SerializationBinder binder, string fileName, ILegacyTypeConverter<T, TLegacy> converter)
        : base(binder, fileName)
    {
        _Converter = converter;
    }

    public override IEnumerator<T> GetEnumerator()
    {
        using (FileStream stream = new FileStream(FileName, FileMode.Open, FileAccess.Read, FileShare.Read))
        {
            BinaryFormatter formatter = new BinaryFormatter();
            // The binder is set only when one was given; otherwise the formatter resolves types
            // with its default behaviour.
            if (Binder != null)
            {
                formatter.Binder = Binder;
            }
            // Reading continues to the end of the stream. An item that is neither TLegacy nor T is
            // yielded as null. The file stays open until enumeration completes or the enumerator
            // is disposed.
            while (stream.Position < stream.Length)
            {
                object item = formatter.Deserialize(stream);
                TLegacy legacyItem = item as TLegacy;
                yield return legacyItem == null ? item as T : _Converter.Convert(legacyItem);
            }
        }
    }
}
