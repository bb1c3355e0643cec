// Written from its callers (FileStore2<T>): one value of T kept in one file through a serializer.
using System;
using System.IO;

/// <summary>
/// Opens the file on first use with the given sharing; Get reads the value, Write replaces the
/// file's content. Disposing closes the file.
/// </summary>
internal sealed class FileStore<T> : IScope<T>, IWriter<T>
{
	private readonly string filePath;
	private readonly IStreamSerializer<T> serializer;
	private readonly FileShare fileShare;
	private FileStream stream;

	public FileStore(string filePath, IStreamSerializer<T> serializer, FileShare fileShare)
	{
		ArgumentValidator.ThrowIfNullOrEmpty(filePath, "filePath");
		ArgumentValidator.ThrowIfNull(serializer, "serializer");
		this.filePath = filePath;
		this.serializer = serializer;
		this.fileShare = fileShare;
	}

	public T Get()
	{
		if (stream == null)
		{
			stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, fileShare);
		}
		stream.Position = 0;
		return serializer.Deserialize(stream);
	}

	public void Write(T value)
	{
		if (stream == null)
		{
			stream = new FileStream(filePath, FileMode.Create, FileAccess.Write, fileShare);
		}
		stream.SetLength(0);
		serializer.Serialize(stream, value);
		stream.Flush();
	}

	public void Dispose()
	{
		if (stream != null)
		{
			stream.Dispose();
			stream = null;
		}
	}
}
