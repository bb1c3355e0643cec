/*
 * Loads change elements from a file stored in a legacy binary dump format. Release copies the file
 * to a name with BackupSuffix appended and then empties the original. If that copy or truncation
 * throws, the exception is traced as a warning and the file is deleted instead.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

using Ellavan.ADA.Common;
using Ellavan.ADA.Common.IO.Serialization;
using Ellavan.Auditing.Services;
using Ellavan.Common.Services.IO;

sealed class ChangeLogFileReader : IPocketReader<ADChangeElem>
{
	public static readonly string BackupSuffix = StringResources.GetString(-1000466329);

	private readonly string FileName;

	public ChangeLogFileReader(string FileName)
	{
		this.FileName = FileName;
	}

	public IEnumerable<ADChangeElem> Load()
	{
		return new FilePocketReader<ADChangeElem>(FileName, new LegacyDumpBinarySerializer<ADChangeElem>()).Load();
	}
	public void Release()
	{
		string file_name_2 = null;
		try
		{
			if (File.Exists(FileName))
			{
				file_name_2 = FileName + BackupSuffix;

				Trace.TraceInformation(StringResources.GetString(-1000466308) + FileName + StringResources.GetString(-1000466344) + file_name_2 + StringResources.GetString(-1000461437));
				// Overwrite is true, so a backup left by an earlier Release is replaced rather
				// than causing an exception.
				File.Copy(FileName, file_name_2, true);
				Trace.TraceInformation(StringResources.GetString(-1000466389) + FileName + StringResources.GetString(-1000461437));
				// File.Create truncates the existing file to zero length, and Close releases the
				// handle it returns.
				File.Create(FileName).Close();
			}
			else
			{
				Trace.TraceInformation(StringResources.GetString(-1000466381) + FileName + StringResources.GetString(-1000466406));
			}
		}
		catch (Exception ex)
		{
			Trace.TraceWarning(StringResources.GetString(-1000466184), ex.ToString());
			FileHelper.DeleteFileSafe(FileName);
			Trace.TraceInformation(StringResources.GetString(-1000466270));
		}
	}
}
