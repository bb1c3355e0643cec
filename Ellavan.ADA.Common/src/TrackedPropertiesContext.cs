using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Ellavan.ADA.Common.Snapshot;

/// <summary>
/// Provides a proxy over an <see cref="IObjectPropertiesContext"/> that keeps track of updated properties.
/// </summary>
internal sealed class TrackedPropertiesContext : IObjectPropertiesContext, IObjectPropertiesReadContext, IEnumerable<KeyValuePair<string, string>>
{
    /// <summary>
    /// Running sum of key and value lengths; null and empty values count as zero.
    /// </summary>
    private readonly IObjectPropertiesContext _pc;
    private Int64 _totalLength;
    /// <summary>
    /// Names are compared case-insensitively, so updating "cn" and then "CN" records a single
    /// changed name.
    /// </summary>
    private readonly HashSet<string> _updatedPropertyNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// The total is built before _pc is assigned and is only changed by UpdatePropertyValue, so
    /// changes made directly on the wrapped context are not counted.
    /// </summary>
    public TrackedPropertiesContext(IObjectPropertiesContext pc)
    {
        // Counting the length of all keys and values of the underlying context.
        foreach (var pair in pc)
        {
            SetTotalLength(GetTotalLength() + pair.Key.Length);
            SetTotalLength(GetTotalLength() + (!string.IsNullOrEmpty(pair.Value) ? pair.Value.Length : 0));
        }

        _pc = pc;
    }

    public string GetPropertyValue(string propertyName) => (_pc.GetPropertyValue(propertyName));

    public bool TryGetPropertyValue(string propertyName, out string propertyValue) => (_pc.TryGetPropertyValue(propertyName, out propertyValue));

    /// <summary>
    /// Updates a property value.
    /// </summary>
    /// <param name="propertyName">A property name whos value will be updated.</param>
    /// <param name="propertyValue">A new property value.</param>
    public void UpdatePropertyValue(string propertyName, string propertyValue)
    {
        // Keeping an incremental length counter up to date.
        var oldPropertyValue = _pc.GetPropertyValue(propertyName);

        // Example: replacing "abc" with "hello" lowers the total by 3 and then raises it by 5.
        if (!string.IsNullOrEmpty(oldPropertyValue))
        {
            SetTotalLength(GetTotalLength() - oldPropertyValue.Length);
        }

        // The name is recorded even when the new value equals the old one.
        _updatedPropertyNames.Add(propertyName);

        _pc.UpdatePropertyValue(propertyName, propertyValue);

        SetTotalLength(GetTotalLength() + (!string.IsNullOrEmpty(propertyValue) ? propertyValue.Length : 0));
    }

    /// <summary>
    /// Gets total length of all keys and values stored.
    /// </summary>
    public Int64 GetTotalLength()
    {
        return _totalLength;
    }

    private void SetTotalLength(Int64 value)
    {
        _totalLength = value;
    }

    /// <summary>
    /// Gets the underlying object identifier.
    /// </summary>
    public Guid ObjectId => (_pc.ObjectId);

    /// <summary>
    /// Gets a context that holds only the updated properties.
    /// </summary>
    /// <returns>An <see cref="IObjectPropertiesContext"/> with the updated properties, or <c>null</c> if nothing was updated.</returns>
    public IObjectPropertiesContext ToChangedContext()
    {
        // Returning null rather than an empty context tells callers that nothing was updated.
        if (_updatedPropertyNames.Count() <= 0)
        {
            return null;
        }

        var roContext = new ObjectPropertiesContext(this.ObjectId);

        // Values are read back from the wrapped context, so each reflects the last update to that
        // name.
        foreach (var propertyName in GetChangedNames())
        {
            roContext.UpdatePropertyValue(propertyName, GetPropertyValue(propertyName));
        }

        return roContext;
    }

    /// <summary>
    /// Gets an enumerator object that allows iterating the underlying collection.
    /// </summary>
    /// <returns>An enumerator object.</returns>
    public IEnumerator<KeyValuePair<string, string>> GetEnumerator() => (_pc.GetEnumerator());

    /// <summary>
    /// Gets all updated property names.
    /// </summary>
    /// <returns>A sequence of updated property names.</returns>
    public IEnumerable<string> GetChangedNames() => (_updatedPropertyNames);

    #region IEnumerable Members

    IEnumerator IEnumerable.GetEnumerator() => (_pc.GetEnumerator());
    #endregion
}
