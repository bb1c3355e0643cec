namespace Ellavan.ADA.AuditDataModel
{
    using System.Collections.Generic;
    /// <summary>
    /// Describes interface to a Active Directory Object's property.
    /// </summary>
    public interface IObjectProperty
    {
        /// <summary>
        /// Gets or sets Name of the property.
        /// </summary>
        string Name { get; set; }


        /// <summary>
        /// Gets Value of the property.
        /// </summary>
        string Value { get; }


        /// <summary>
        /// Gets Values of the property.
        /// </summary>
        List<string> Values { get; }


        /// <summary>
        /// Determines whether a property is a 'MultiValue' property.
        /// </summary>
        bool MultiValue { get; set; }
    }
}
