/// <summary>
/// Mutable state for one profile: name, enabled flag, SensitiveDataReportType settings and a
/// NamedValue collection. The collection is created once and GetItems returns the same instance
/// each time, so callers add to it directly. No setter replaces it.
/// </summary>
internal sealed class ProfileState
{
    private string _profileName;
    private bool _isEnabled;
    private SensitiveDataReportType _settings;
    private readonly System.Collections.ObjectModel.Collection<NamedValue> _items = new System.Collections.ObjectModel.Collection<NamedValue>();
    public string GetProfileName()
    {
        return this._profileName;
    }
    public void SetProfileName(string value)
    {
        this._profileName = value;
    }
    public bool GetIsEnabled()
    {
        return this._isEnabled;
    }
    public void SetIsEnabled(bool value)
    {
        this._isEnabled = value;
    }
    public SensitiveDataReportType GetSettings()
    {
        return this._settings;
    }
    public void SetSettings(SensitiveDataReportType value)
    {
        this._settings = value;
    }
    public System.Collections.ObjectModel.Collection<NamedValue> GetItems()
    {
        return this._items;
    }
}
