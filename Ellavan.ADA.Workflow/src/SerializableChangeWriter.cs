/*
 * Writes changes to a file by way of a temporary file in the same directory, creating that
 * directory if needed. Each change is cast to T and written by a positional collection writer. The
 * temp file is copied over the target only after that writer is disposed, so a failure while
 * writing leaves any existing target untouched. On failure the temp file is deleted and the
 * exception rethrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Ellavan.ADA.AuditDataModel;
using Ellavan.Common.Services.IO;

internal sealed class SerializableChangeWriter<T> where T : IChange
{
	private ISerializer<T> serializer;

	internal SerializableChangeWriter(ISerializer<T> serializer)
	{
		this.serializer = serializer;
	}

	internal void WriteToFile(IEnumerable<IChange> changes, string path)
	{
		string directoryName = Path.GetDirectoryName(path);
		if (!Directory.Exists(directoryName))
		{
			Directory.CreateDirectory(directoryName);
		}
		string text = FileHelper.CreateTempFileName(directoryName);
		if (File.Exists(text))
		{
			File.Delete(text);
		}
		try
		{
			using (SerializablePositionalCollectionWriter<T> serializablePositionalCollectionWriter = new SerializablePositionalCollectionWriter<T>(text, serializer))
			{
				foreach (IChange item in changes)
				{
					serializablePositionalCollectionWriter.WriteItem((T)item);
				}
			}
		}
		catch (Exception ex)
		{
			Trace.TraceInformation(ResourceStrings.LookupString(2110816428), text, ex);
			FileHelper.DeleteFileSafe(text);
			throw;
		}
		File.Copy(text, path, overwrite: true);
		FileHelper.DeleteFileSafe(text);
	}
}
