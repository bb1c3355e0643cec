/*
 * Loads the files of one database for the loader base, which gets three things from it: the
 * command that returns file rows, the writer's file consumer that receives the results, and a
 * reader that turns each row into a DatabaseFile with name, file group and usage.
 */
using System;
using System.Data;
using Ellavan.SQLA.Common.Helpers;
using Ellavan.SQLA.Sit.ObjectModel;
using Ellavan.SQLA.Sit.Snapshot.Common;

internal sealed class DatabaseFileRepository : ObjectLoaderBase<DatabaseFile>, DatabaseCollector, IDbLoadable
{
	public override SitObjectType ObjectKind => SitObjectType.DbFiles;

	protected override IDbCommand CreateCommand()
	{
		// Files are queried per database, so DbObject must be set before loading.
		return Database.CreateDatabaseFilesCommand(DbObject.Name);
	}

	protected override IDisposableConsumer<DatabaseFile> CreateConsumer()
	{
		return Writer.GetDatabaseFileConsumer();
	}

	protected override DatabaseFile ReadObject(IDataReader reader)
	{
		return new DatabaseFile
		{
			FileName = SqlHelper.GetValue<string>(reader, FormatStrings.Get(1048348194)),
			FileGroup = SqlHelper.GetValue<string>(reader, FormatStrings.Get(1048348179)),
			Usage = ParseUsage(SqlHelper.GetValue<string>(reader, FormatStrings.Get(1048348163)))
		};
	}

	/// <summary>
	/// Maps the usage column to DATA_ONLY or LOG_ONLY by exact string comparison, so any other
	/// text, including a different case, throws.
	/// </summary>
	private DatabaseFileUsage ParseUsage(string usage)
	{
		string text = usage;
		if (text == FormatStrings.Get(1048348663))
		{
			return DatabaseFileUsage.DATA_ONLY;
		}
		if (text == FormatStrings.Get(1048348647))
		{
			return DatabaseFileUsage.LOG_ONLY;
		}
		// The exception message includes the unmatched value, so an unexpected usage string shows
		// up in the error.
		throw new InvalidCastException(FormatStrings.Get(1048351966) + usage + FormatStrings.Get(1048348628));
	}
}
