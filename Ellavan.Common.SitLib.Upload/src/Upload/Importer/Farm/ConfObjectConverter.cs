using System;
using Ellavan.Common.SitLib.Upload.DataBase.ConfRep;
using Ellavan.Common.SitLib.Upload.DataBase.SRSConfigurationReporting;

namespace Ellavan.Common.SitLib.Upload.Importer.Farm
{
    public static class ConfObjectConverter
    {
        /// <summary>
        /// The computer name the SharePoint Online tenant-level objects are written under (126's
        /// TenantObjectsConverter); its value is the one that converter names its tenant-level
        /// objects by (TenantObjectsConverter.AllTenantLevelObjects, read nowhere else).
        /// </summary>
        public const string TenantMetadataComputerName = "SPO_TENANT_LEVEL_{25A8E1A1-F3DB-4D64-85DC-238039AF1702}";

        /// <summary>
        /// Builds the configuration object that stands for a monitored item; it has no real
        /// directory identity, so its GUID is all zeros and its SID null.
        /// </summary>
        public static ConfRepComputerObject2 MakeConfObject(string mpItemName, bool hidden)
        {
            return new ConfRepComputerObject2
            {
                Item = new ConfRepItem(mpItemName),
                ObjectGUID = Guid.Empty.ToString(),
                ObjectSid = null,
                Hidden = hidden,
            };
        }

        public static ConfRepObjectPropertyValue MakePropertyValue(string name, string value)
        {
            return MakePropertyValue(name, String.Empty, value);
        }

        /// <summary>
        /// Every property made here is passed true as its third argument; the two-argument form
        /// gives it an empty display name.
        /// </summary>
        public static ConfRepObjectPropertyValue MakePropertyValue(string name, string displayName, string value)
        {
            return new ConfRepObjectPropertyValue(new ConfRepObjectProperty(name, displayName, true), value);
        }

    }
}
