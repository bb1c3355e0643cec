/*
 * Converts T values to and from a Stream through Serialize and Deserialize.
 */
using System.IO;

internal interface IStreamSerializer<T>
{
    void Serialize(Stream stream, T value);

    T Deserialize(Stream stream);
}
