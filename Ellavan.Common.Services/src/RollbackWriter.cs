/*
 * Writes serialized items to a file through a TemporaryFileStream wrapper whose Undo is exposed
 * directly. The constructor ensures the target directory exists, then layers a serializing
 * positional writer over the wrapper; WriteItem goes through that writer while Undo goes straight
 * to the wrapper.
 */
using System;
using System.IO;
using Ellavan.Common.Services.IO;

internal sealed class RollbackWriter<T> : IRollbackCollectionWriter<T>, ICollectionWriter<T>, IDisposable
{
    public RollbackWriter(string fullFileName, ISerializer<T> serializer)
    {
        // CreateDirectory also creates any missing parent directories.
        var dir = Path.GetDirectoryName(fullFileName);
        if (!Directory.Exists(dir))
        {
            Directory.CreateDirectory(dir);
        }
        writeWrapper = new TemporaryFileStream(fullFileName);
        baseWriter = new SerializablePositionalCollectionWriter<T>(writeWrapper, serializer);
    }

    public void Undo()
    {
        writeWrapper.Undo();
    }

    public void WriteItem(T item)
    {
        baseWriter.WriteItem(item);
    }

    public void Dispose()
    {
        // The serializing writer is disposed before the stream it writes into, so it never holds a
        // closed stream.
        if (baseWriter != null)
        {
            baseWriter.Dispose();
            baseWriter = null;
        }

        if (writeWrapper != null)
        {
            writeWrapper.Dispose();
        }
        SetDisposed(true);
    }

    private ICollectionWriter<T> baseWriter;
    private readonly TemporaryFileStream writeWrapper;
    private bool _isDisposed = false;

    public bool IsDisposed()
    {
        return _isDisposed;
    }

    private void SetDisposed(bool isDisposed)
    {
        _isDisposed = isDisposed;
    }
}
