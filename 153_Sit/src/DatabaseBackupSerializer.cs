using Ellavan.SQLA.Sit.ObjectModel;
using System;

internal sealed class DatabaseBackupSerializer : SerializerBase<DatabaseBackup>
{
    public string TypeName => FormatStrings.Get(1048356191);

    public DatabaseBackup Deserialize(string item)
    {
        // Three fields in the order Serialize writes them: local time, UTC time, then backup type.
        string[] parts = SerializationHelper.Deserialize(item, 3);
        return new DatabaseBackup
        {
            LastBackup = DateTime.Parse(parts[0]),
            LastBackupUtc = SerializationHelper.ParseDateTime(parts[1], DateTimeKind.Utc),
            BackupType = parts[2]
        };
    }

    public string Serialize(DatabaseBackup item)
    {
        return SerializationHelper.Serialize(new object[]
        {
            item.LastBackup,
            item.LastBackupUtc,
            item.BackupType
        });
    }
}
