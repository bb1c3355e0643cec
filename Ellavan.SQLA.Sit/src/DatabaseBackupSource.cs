/*
 * Supplies what ObjectLoaderBase needs for one database's backup history: a command built from the
 * current database object's name, the writer's backup consumer, and a mapping from each reader row
 * to a DatabaseBackup.
 */
using Ellavan.SQLA.Common.Helpers;
using Ellavan.SQLA.Sit.ObjectModel;
using Ellavan.SQLA.Sit.Snapshot.Common;
using System;
using System.Data;

internal sealed class DatabaseBackupSource : ObjectLoaderBase<DatabaseBackup>, DatabaseCollector, IDbLoadable
{
    public override SitObjectType ObjectKind => SitObjectType.DbBackupsUsed;

    protected override IDbCommand CreateCommand()
    {
        return this.Database.CreateDatabaseBackupCommand(this.DbObject.Name);
    }

    protected override IDisposableConsumer<DatabaseBackup> CreateConsumer()
    {
        return this.Writer.GetDatabaseBackupConsumer();
    }

    protected override DatabaseBackup ReadObject(IDataReader reader)
    {
        DatabaseBackup databaseBackup = new DatabaseBackup();
        databaseBackup.LastBackup = reader.GetValue<DateTime>("LastBackup");
        databaseBackup.BackupType = reader.GetValue<string>("BackupType");
        short timeZoneOffsetMinutes = reader.GetValue<short>("TimeZoneOffsetMinutes");
        // The offset counts quarter hours, so -20 gives -300 minutes and a local LastBackup of
        // 10:00 becomes 15:00 UTC; the value 127 leaves LastBackupUtc null.
        databaseBackup.LastBackupUtc = timeZoneOffsetMinutes != 127 ? new DateTime?(databaseBackup.LastBackup - TimeSpan.FromMinutes(timeZoneOffsetMinutes * 15)) : new DateTime?();
        return databaseBackup;
    }
}
