using System;

namespace Ellavan.ADA.Common.Snapshot
{
    /// <summary>
    /// GetPropertyValue returns string.Empty both for a missing property and for an empty value, so
    /// use TryGetPropertyValue when the difference matters.
    /// </summary>
    public interface IObjectPropertiesReadContext
    {
        /// <summary>
        /// Gets object identifier, associated with the current read context.
        /// </summary>
        Guid ObjectId { get; }

        /// <summary>
        /// Gets value of a property with the specified name from the current read context.
        /// </summary>
        /// <param name="propertyName">Name of the property to be read.</param>
        /// <returns>Property value, string.Empty if not found in context.</returns>
        string GetPropertyValue(string propertyName);

        /// <summary>
        /// Attempts to return value of a property with the specified name from the current read context.
        /// </summary>
        /// <param name="propertyName">Name of the property to be read.</param>
        /// <param name="propertyValue">When this method returns, contains value of the corresponding property. If no corresponding property found, propertyValue contains string.Empty.</param>
        /// <returns>True if value was successfully returned, false otherwise.</returns>
        bool TryGetPropertyValue(string propertyName, out string propertyValue);
    }

}
