using System.Collections;
using System.Collections.Generic;

namespace Ellavan.ADA.Common.Snapshot
{
    /// <summary>
    /// Combines read access, enumeration of name-value pairs and in-place value updates.
    /// </summary>
    public interface IObjectPropertiesContext :
        IObjectPropertiesReadContext, 
        IEnumerable<KeyValuePair<string, string>>
    {
        /// <summary>
        /// Updates property value for the current object instance.
        /// </summary>
        /// <param name="propertyName">Property name.</param>
        /// <param name="value">Value to be assigned.</param>
        void UpdatePropertyValue(string propertyName, string value);
    }

   
}
