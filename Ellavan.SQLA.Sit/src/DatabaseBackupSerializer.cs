/*
 * Converts a DatabaseBackup to and from one delimited text record through SerializationHelper, so
 * Deserialize must read the three fields in the order Serialize joins them.
 */
using Ellavan.SQLA.Sit.ObjectModel;
using System;

internal sealed class DatabaseBackupSerializer : SerializerBase<DatabaseBackup>
{
    public override string TableName => FormatStrings.Get(1048356191);

    public override DatabaseBackup Deserialize(string item)
    {
        // Three fields in the order Serialize writes them: local time, UTC time, then backup type.
        string[] parts = SerializationHelper.Split(item, 3);
        // The local time uses plain DateTime.Parse, while the UTC time goes through the helper
        // with DateTimeKind.Utc.
        return new DatabaseBackup
        {
            LastBackup = DateTime.Parse(parts[0]),
            LastBackupUtc = SerializationHelper.ParseDateTime(parts[1], DateTimeKind.Utc),
            BackupType = parts[2]
        };
    }

    public override string Serialize(DatabaseBackup item)
    {
        return SerializationHelper.Join(new object[]
        {
            item.LastBackup,
            item.LastBackupUtc,
            item.BackupType
        });
    }
}
