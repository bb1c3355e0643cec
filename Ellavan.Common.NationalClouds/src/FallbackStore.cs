/*
 * Wraps another IStore and keeps a backup copy beside each file. Reads try the primary file, then
 * the backup, and otherwise return a new T with false. Writes go through the inner store and, once
 * the written file reads back, are copied to the backup path.
 */
using System;
using System.IO;
using Ellavan.Common.NationalClouds;

internal sealed partial class FallbackStore<T> : IStore<T> where T : new()
{
	private readonly IStore<T> store;

	public FallbackStore(IStore<T> store)
	{
		if (store == null)
		{
			throw new ArgumentNullException(SR.GetString(SR.Store));
		}
		this.store = store;
	}

	public bool TryGet(String filePath, out T value)
	{
		if (store.TryGet(filePath, out value))
		{
			return true;
		}
		string backupFilePath = FallbackStore<T>.GetBackupPath(filePath);
		if (store.TryGet(backupFilePath, out value))
		{
			return true;
		}
		value = Activator.CreateInstance<T>();
		return false;
	}

	public void Set(String filePath, T value)
	{
		store.Set(filePath, value);
		T exists;
		if (store.TryGet(filePath, out exists))
		{
			String backupFilePath = FallbackStore<T>.GetBackupPath(filePath);
			// Overwrite is true, so the backup tracks the most recent write that could be read
			// back.
			File.Copy(filePath, backupFilePath, true);
		}
	}

	/// <summary>
	/// The backup name is a resource format applied to the file name, and it is placed in the same
	/// directory.
	/// </summary>
	public static String GetBackupPath(String filePath)
	{
		ArgumentValidator.ThrowIfNull(filePath, SR.GetString(SR.FilePath));
		return Path.Combine(Path.GetDirectoryName(filePath),
							String.Format(SR.GetString(SR.BackupFilePathTemplate), Path.GetFileName(filePath)));
	}
}
