/// <summary>
/// Immutable pair of strings read through getter methods; either value is kept exactly as passed,
/// including null.
/// </summary>
internal sealed class NamedValue
{
    private readonly string _name;
    private readonly string _value;
    public NamedValue(string name, string value)
    {
        this._name = name;
        this._value = value;
    }
    public string GetName()
    {
        return this._name;
    }
    public string GetValue()
    {
        return this._value;
    }
}
