namespace Ellavan.ADA.AuditDataModel
{
    using System;
    using System.Collections.Generic;
    /// <summary>
    /// Describes interface to an Active Directory Object
    /// </summary>
    public interface IObject
    {
        /// <summary>
        /// Gets or sets the global unique identitfier of the Active Directory Object.
        /// </summary>
        Guid ObjectGuid { get; set; }


        /// <summary>
        /// Gets or sets name of the Active Directory Object.
        /// </summary>
        string ObjectName { get; set; }


        /// <summary>
        /// Gets or sets the path of the Active Directory Object.
        /// </summary>
        string ObjectPath { get; set; }


        /// <summary>
        /// Gets or sets the type of the Active Directory Object.
        /// </summary>
        string ObjectType { get; set; }


        /// <summary>
        /// The properties linked to the Active Directory Object.
        /// </summary>
        IList<ObjectProperty> Properties { get; }
    }
}
