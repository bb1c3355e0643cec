/*
 * Keeps one CSV reader at a time, keyed by the directory it was opened in, and disposes that
 * reader together with the cache.
 */
using System;
using Ellavan.AuditCore;
using System.IO;
using Ellavan.ADA.StateInTimeDataProvider.EffectivePermissions;

internal sealed class CsvReaderCache :IDisposable
{
	/// <summary>
	/// Gets a new OR the cached one for the same directory.
	/// </summary>
	/// <param name="cookie"></param>
	public CsvReader GetReader(EffectivePermissionsCookie cookie, string directoryPath)
	{
		// A repeat call for the same directory returns the cached reader unchanged, ignoring the
		// cookie's file and position, so reading continues where the last caller stopped.
		if (this.directoryPath == directoryPath)
		{
			return this.csvFileReader;
		}

		this.directoryPath = directoryPath;
		// The file name is the cookie's schema object plus the CSV extension, and reading starts
		// at the cookie's saved position.
		this.csvFileReader = new CsvReader(this.GetFullPath(cookie));
		this.csvFileReader.Position = cookie.FilePosition;
		return this.csvFileReader;
	}
	public void Dispose()
	{
		this.csvFileReader?.Dispose();
	}
	private string GetFullPath(EffectivePermissionsCookie cookie)
	{
		string filename = cookie.SchemaObject.ToString() + Constants.CSV_FILE_EXT;
		return Path.Combine(this.directoryPath, filename);
	}
	private CsvReader csvFileReader;
	private string directoryPath;
}
