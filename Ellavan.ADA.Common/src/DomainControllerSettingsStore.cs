/*
 * Loads and saves domain controller entries in a settings file under the default data folder. The
 * path goes through a subfolder named after this store's name. All access passes through one
 * synchronized storage wrapped around a backup storage.
 */
using System.IO;

using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Configurations;
using Ellavan.ADA.Common.EllavanLists;
using Ellavan.Auditing.Services;

/// <summary>
/// Loads and saves domain controller entries in the data folder.
/// </summary>
internal sealed class DomainControllerSettingsStore
{
    private readonly string _Name;
    private readonly ISettingsStorage<DomainControllerEntries> _Storage = new SynchronizedSettingsFileStorage<DomainControllerEntries>(new SettingsFileBackupStorage<DomainControllerEntries>(), ResourceStrings.GetString(-1403052227));

    public DomainControllerSettingsStore(string name)
    {
        _Name = name;
    }

    public bool TryLoadEntries(out DomainControllerEntries entries)
    {
        return _Storage.TryLoad(GetSettingsFilePath(), out entries);
    }

    public void SaveEntries(DomainControllerEntries entries)
    {
        _Storage.Save(GetSettingsFilePath(), entries);
    }

    /// <summary>
    /// The path is rebuilt on every call, so each load or save uses the data folder that is current
    /// at that moment.
    /// </summary>
    private string GetSettingsFilePath()
    {
        string dataFolder = FileFolderOperations.GetDefaultDataFolder(eSessionProvider.espADCR, EllaVanFolders.Data);
        return Path.Combine(Path.Combine(dataFolder, _Name, ResourceStrings.GetString(-1403053848)), ResourceStrings.GetString(-1403053828));
    }
}
