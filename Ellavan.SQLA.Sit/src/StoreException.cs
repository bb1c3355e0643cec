/*
 * An exception that carries a category, a detail and a reference string. They are set once in the
 * constructor and read back through getters, and the base Exception message is not set from them.
 */
using System;

internal sealed class StoreException : Exception
{
    private readonly string _category;
    private readonly string _detail;
    private readonly string _reference;

    public StoreException(string category, string detail, string reference)
    {
        _category = category;
        _detail = detail;
        _reference = reference;
    }

    public string GetCategory()
    {
        return _category;
    }

    public string GetDetail()
    {
        return _detail;
    }

    public string GetReference()
    {
        return _reference;
    }
}
