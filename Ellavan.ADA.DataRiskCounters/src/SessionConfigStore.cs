/*
 * Loads and saves a StateInTimeSessionConfiguration at one fixed file path through
 * SettingsFileBackupStorage. Each call builds its own storage instance.
 */
using Ellavan.Auditing.Services;

internal sealed class SessionConfigStore
{
    private string _filePath;
    public SessionConfigStore(string filePath)
    {
        this._filePath = filePath;
    }
    public Ellavan.ADA.DataRiskCounters.StateInTimeSessionConfiguration Load()
    {
        Ellavan.ADA.DataRiskCounters.StateInTimeSessionConfiguration result;
        // If TryLoad fails, Load returns a new empty configuration instead of an error.
        if (!new SettingsFileBackupStorage<Ellavan.ADA.DataRiskCounters.StateInTimeSessionConfiguration>().TryLoad(this._filePath, out result))
        {
            result = new Ellavan.ADA.DataRiskCounters.StateInTimeSessionConfiguration();
        }
        return result;
    }
    public void Save(Ellavan.ADA.DataRiskCounters.StateInTimeSessionConfiguration configuration)
    {
        SettingsFileBackupStorage<Ellavan.ADA.DataRiskCounters.StateInTimeSessionConfiguration> storage = new SettingsFileBackupStorage<Ellavan.ADA.DataRiskCounters.StateInTimeSessionConfiguration>();
        storage.Save(this._filePath, configuration);
    }
}
