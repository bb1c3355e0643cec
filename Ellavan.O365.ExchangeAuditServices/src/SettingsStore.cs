/*
 * Loads and saves the mailbox audit collector settings as an XML file under a tenant folder, using
 * a synchronized storage wrapper built fresh for each call. TryLoad turns a missing, empty or
 * unreadable file into a false result, while Save lets write errors reach the caller.
 */
using Ellavan.Common.Services.IO;
using Ellavan.O365.ExchangeAuditServices.MailboxAudit;
using System;
using System.Diagnostics;
using System.IO;

internal sealed class SettingsStore
{
    private readonly string _tenantStorageFolderPath;

    /// <summary>
    /// An empty path is rejected here, so the later Path.Combine calls always have a folder to
    /// combine with.
    /// </summary>
    public SettingsStore(string tenantStorageFolderPath)
    {
        if (string.IsNullOrEmpty(tenantStorageFolderPath))
            throw new ArgumentException("Value cannot be null or empty.", nameof(tenantStorageFolderPath));
        this._tenantStorageFolderPath = tenantStorageFolderPath;
    }

    public bool TryLoad(out MailboxAuditLogCollectorSettings result)
    {
        result = null;
        try
        {
            Trace.TraceInformation("Trying to read collector settings in '{0}'.", (this._tenantStorageFolderPath ?? string.Empty));
            string mailboxConfigPath = Path.Combine(_tenantStorageFolderPath, StringLookup.GetString(-587400511));
            // A zero-length file counts as no settings, so an empty file never reaches the
            // deserializer.
            if (!File.Exists(mailboxConfigPath) || new FileInfo(mailboxConfigPath).Length == 0L)
            {
                string format = "Collector settings are not found in '{0}'.";
                object[] objArray = new object[1]
                {
        mailboxConfigPath ?? string.Empty
                };
                Trace.TraceInformation(format, objArray);
                return false;
            }
            using (var storage = CreateTenantSettingsStorage(mailboxConfigPath))
                result = storage.Read();
            Trace.TraceInformation("Reading settings successful in '{0}'. Settings: {1}.", _tenantStorageFolderPath ?? string.Empty, result);
            return true;
        }
        catch (Exception ex)
        {
            // Any failure, including a read or deserialization error, is traced and reported as
            // false. In that case result stays null, because it is assigned only after Read
            // returns.
            Trace.TraceError("An error occured while detecting collector settings location in '{0}'. Error: {1}.", _tenantStorageFolderPath ?? string.Empty, ex.ToString());
            return false;
        }
    }

    /// <summary>
    /// A null settings object is silently ignored, and exceptions from the write are not caught.
    /// </summary>
    public void Save(MailboxAuditLogCollectorSettings result)
    {
        if (result == null)
            return;
        string mailboxConfigPath = Path.Combine(_tenantStorageFolderPath, StringLookup.GetString(-587400511));
        Trace.TraceInformation("Write collector settings in '{0}'. \n Settings: {1}.", mailboxConfigPath ?? string.Empty, result);
        using (var tenantSettingsStorage = CreateTenantSettingsStorage(mailboxConfigPath))
            tenantSettingsStorage.Write(result);
    }

    /// <summary>
    /// Both TryLoad and Save build their storage here, so they share the file name, the XML
    /// serializer and the "CollectorSettings" name passed to the synchronized wrapper. The caller
    /// disposes the storage after one use.
    /// </summary>
    private SynchronizedObjectStorage<MailboxAuditLogCollectorSettings> CreateTenantSettingsStorage(string currentFileName)
    {
        string filePathToStorageSettings = currentFileName;
        return new SynchronizedObjectStorage<MailboxAuditLogCollectorSettings>(new SerializableObjectStorage<MailboxAuditLogCollectorSettings>(filePathToStorageSettings, new XmlObjectSerializer<MailboxAuditLogCollectorSettings>()), "CollectorSettings");
    }
}
