using System.Xml.Serialization;

using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.Configurations.Interfaces;

namespace Ellavan.O365.Spa.Core.Configurations
{
    /// <summary>
    /// Names are fixed with XmlEnum, so renaming a member does not change the stored configuration.
    /// </summary>
    public enum AicRightsMappingSource
    {
        [XmlEnum("UnAssigned")]
        UnAssigned,
        [XmlEnum("Read")]
        Read,
        [XmlEnum("Write")]
        Write,
        [XmlEnum("Delete")]
        Delete,
        [XmlEnum("Manage")]
        Manage,
        [XmlEnum("Admin")]
        Admin,
        /// <summary>
        /// Unknown is set to -1 so it stays out of the 0-based range of the other values.
        /// </summary>
        [XmlEnum("Unknown")]
        Unknown = -1,

        // The SharePoint Online access expert's (126) names for the indicator sets of each right;
        // kept out of the XML form, which names them as above.
        [XmlIgnore]
        ReadPermissionIndicators = Read,
        [XmlIgnore]
        WritePermissionIndicators = Write,
        [XmlIgnore]
        DeletePermissionIndicators = Delete,
        [XmlIgnore]
        ManagePermissionIndicators = Manage,
        [XmlIgnore]
        GrantAdminPermissionIndicators = Admin,
    }
}
