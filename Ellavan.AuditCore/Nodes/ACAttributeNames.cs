// Part of Ellavan.AuditCore, missing from the tree and written from its callers (158 status and
// licence nodes): the attribute names of the store's status and licence nodes.
namespace Ellavan.AuditCore
{
    public static class ACStatusAttributes
    {
        public const string IdName = "Id";
        public const string Description = "Description";
        public const string State = "State";
        public const string StatusDateTime = "StatusDateTime";
        public const string LastDataCollectionTime = "LastDataCollectionTime";
    }

    public static class ACAttributes
    {
        public const string LicenseCompanyName = "CompanyName";
        public const string LicenseExpirationDate = "ExpirationDate";
        public const string LicenseMaxUserCount = "MaxUserCount";
        public const string LicenseMaintenaceEndDate = "MaintenanceEndDate";
        public const string LicenseType = "Type";
        public const string Version = "Version";
    }
}
