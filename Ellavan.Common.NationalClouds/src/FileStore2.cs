/*
 * Reads and writes a T in a file through FileStore, with the given serializer and share mode
 * applied to each open. TryGet does not throw. A missing or zero-length file, an empty path, or
 * any exception is traced and yields false with value left at default. Set rejects an empty path,
 * skips a null value without writing, and otherwise writes through a new FileStore that is
 * disposed right after.
 */
using System;
using System.Diagnostics;
using System.IO;
using Ellavan.Common.NationalClouds;

internal sealed class FileStore2<T> : IStore<T> where T : new()
{
	private readonly IStreamSerializer<T> serializer;
	private readonly FileShare fileShare;
	/// <summary>
	/// Defaults for callers building instances: XML serialization, and FileShare.Read so other
	/// readers may open the file meanwhile.
	/// </summary>
	public static readonly IStreamSerializer<T> DefaultStore = new XmlStore<T>();
	public static readonly FileShare DefaultFileShare = FileShare.Read;

	/// <summary>
	/// Initializes a new instance of the <see cref="FileStore2{T}"/> class.
	/// </summary>
	public FileStore2(IStreamSerializer<T> serializer, FileShare fileShare)
	{
		this.serializer = serializer;
		this.fileShare = fileShare;
	}

	public bool TryGet(String filePath, out T value)
	{
		bool result;
		value = default(T);
		try
		{
			if (String.IsNullOrEmpty(filePath))
			{
				throw new ArgumentException(SR.GetString(SR.PathRequired), SR.GetString(SR.Path));
			}
			// A zero-length file is treated as missing, so it yields false without reaching the
			// deserializer.
			if (!File.Exists(filePath) || new FileInfo(filePath).Length == 0)
			{
				Trace.TraceInformation(SR.GetString(SR.StoredValueMissingOrEmpty), filePath ?? String.Empty);
				return false;
			}
			using (FileStore<T> store = GetFileStore(filePath))
			{
				value = store.Get();
			}
			Trace.TraceInformation(SR.GetString(SR.StoredValueSuccessfullyRead),
								typeof(T).Name, filePath ?? String.Empty, value.ToString());
			result = true;
		}
		catch (Exception exception)
		{
			Trace.TraceError(SR.GetString(SR.StoredValueFailedRead),
							filePath ?? String.Empty, exception.ToString());
			result = false;
		}
		return result;
	}

	public void Set(String filePath, T value)
	{
		if (String.IsNullOrEmpty(filePath))
		{
			throw new ArgumentException(SR.GetString(SR.PathRequired), SR.GetString(SR.Path));
		}
		if (value == null)
		{
			return;
		}
		Trace.TraceInformation(
			String.Format(SR.GetString(SR.StoredValueWrite), value, filePath ?? String.Empty));
		using (FileStore<T> store = GetFileStore(filePath))
		{
			store.Write(value);
		}
	}

	private FileStore<T> GetFileStore(String filePath)
	{
		return new FileStore<T>(filePath, serializer, fileShare);
	}
}
