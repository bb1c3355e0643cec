/*
 * Saves and loads AdminAuditLogCollectorSettings as XML in a file whose name comes from
 * StringLookup, inside a directory fixed at construction. Each load or save builds a fresh storage
 * object through GetStorage and disposes it after one read or write. Loading reports failure
 * through its return value and trace output instead of throwing.
 */
using System;
using System.IO;
using Ellavan.Common.Services.IO;
using Ellavan.O365.ExchangeAuditServices.AdminAuditLog;

internal sealed class AdminAuditSettingsStore
{
    private readonly string fullPath;

    public AdminAuditSettingsStore(string directory)
    {
        // Only null or empty is rejected here; whether the directory exists is not checked until a
        // load or save touches the file.
        if (String.IsNullOrEmpty(directory))
            throw new ArgumentException(StringLookup.GetString(-587402503), StringLookup.GetString(-587402581));

        fullPath = directory;
    }

    public bool TryLoadSettings(out AdminAuditLogCollectorSettings settings)
    {
        settings = null;
        try
        {
            System.Diagnostics.Trace.TraceInformation(StringLookup.GetString(-587402592), fullPath ?? string.Empty);
            var filePath = Path.Combine(fullPath, StringLookup.GetString(-587402628));

            // A zero-length file is treated like a missing one, so the read is skipped and the
            // caller gets false with settings still null.
            if (!File.Exists(filePath) || new FileInfo(filePath).Length == 0)
            {
                System.Diagnostics.Trace.TraceInformation(StringLookup.GetString(-587402669), filePath ?? string.Empty);
                return false;
            }
            using (var storage = GetStorage(filePath))
            {
                settings = storage.Read();
            }
            System.Diagnostics.Trace.TraceInformation(StringLookup.GetString(-587402749), fullPath ?? string.Empty, settings);
            return true;
        }
        catch (Exception e)
        {
            // Any failure here, including a read or deserialization error, is logged and becomes
            // false.
            System.Diagnostics.Trace.TraceError(StringLookup.GetString(-587402790), fullPath ?? string.Empty, e.ToString());
            return false;
        }
    }

    public void SaveSettings(AdminAuditLogCollectorSettings settings)
    {
        // A null argument is ignored silently; unlike loading, errors from writing are not caught
        // and reach the caller.
        if (settings == null)
            return;

        var filePath = Path.Combine(fullPath, StringLookup.GetString(-587402628));
        System.Diagnostics.Trace.TraceInformation(StringLookup.GetString(-587402907), filePath ?? string.Empty, settings);
        using (var storage = GetStorage(filePath))
        {
            storage.Write(settings);
        }
    }

    private SynchronizedObjectStorage<AdminAuditLogCollectorSettings> GetStorage(string filePath)
    {
        var storageFilePath = filePath;
        return new SynchronizedObjectStorage<AdminAuditLogCollectorSettings>(new SerializableObjectStorage<AdminAuditLogCollectorSettings>(storageFilePath, new XmlObjectSerializer<AdminAuditLogCollectorSettings>()), StringLookup.GetString(-587403001));
    }
}
