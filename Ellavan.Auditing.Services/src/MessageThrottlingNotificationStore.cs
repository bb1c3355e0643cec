/*
 * Keeps one timestamp per id through a settings storage wrapped with synchronization and backup.
 * TryLoad never throws. A missing record gives false, and so does a read exception, which is also
 * traced as an error. In both cases the timestamp stays at its default. Save lets its exceptions
 * propagate.
 */
using System;
using System.Diagnostics;
using Ellavan.Auditing.Services;

sealed class MessageThrottlingNotificationStore : IMessageThrottlingNotificationStorage
{
    readonly string _directoryPath;
    readonly ISettingsStorage<MessageThrottlingNotificationRecord> _storage;

    public MessageThrottlingNotificationStore(string directoryPath, Guid id)
    {
        _directoryPath = directoryPath;
        // With id g, the name is
        // "<EventLogsInternalDirectory>\<EventLogsInternalDirectory>_g.cfg".
        var fileName = String.Format("{0}\\{0}_{1}.cfg", Constants.EventLogsInternalDirectory, id);
        _storage = new SynchronizedSettingsFileStorage<MessageThrottlingNotificationRecord>(new SettingsFileBackupStorage<MessageThrottlingNotificationRecord>(), fileName);
    }

    string GetFileName()
    {
        return _directoryPath;
    }

    public bool TryLoad(out DateTime timestamp)
    {
        // Assigned first because an out parameter must be set on every return path, including the
        // failure paths.
        timestamp = new DateTime();
        try
        {
            MessageThrottlingNotificationRecord record;
            if (!_storage.TryLoad(GetFileName(), out record))
                return false;
            timestamp = record.Timestamp;
            return true;
        }
        catch (Exception ex)
        {
            Trace.TraceError("Cannot read " + GetFileName() + ". Details: " + ex.Message);
            return false;
        }
    }

    public void Save(DateTime timestamp)
    {
        var record = new MessageThrottlingNotificationRecord { Timestamp = timestamp };
        _storage.Save(GetFileName(), record);
    }
}
