/// <summary>
/// Mutable pair of a name and an untyped value, both null until set, readable and settable only
/// within the assembly.
/// </summary>
sealed class NamedValue2
{
    private string name;
    private object value;

    internal string GetName()
    {
        return this.name;
    }

    internal void SetName(string value)
    {
        this.name = value;
    }

    internal object GetValue()
    {
        return this.value;
    }

    internal void SetValue(object value)
    {
        this.value = value;
    }
}
