namespace Ellavan.O365.Teams.SIT.Management
{
    /// <summary>
    /// The object types registered for a session (DbSessionManager.InitZeroSession): the labels
    /// SessionTablesUploader files the snapshot objects under, so each must be the exact name it
    /// reads back.
    /// </summary>
    public static class ObjectTypeNames
    {
        public const string SITE = "Team";
        public const string SITELIST = "User";
        public const string SITEDOCUMENT = "Document";
        public const string SITEGROUP = "Principal";
        public const string PERMISSION = "Permission";
    }
}
