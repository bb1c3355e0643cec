namespace Ellavan.ADA.ExchangeServer
{
    /// <summary>
    /// Property names of the objects the Exchange user cmdlets return.
    /// </summary>
    internal static class ADWCommon
    {
        internal const string EXCHANGE_ATTR_IDENTITY = "Identity";
        internal const string EXCHANGE_ATTR_NAME = "Name";
        internal const string EXCHANGE_ATTR_DISPLAY_NAME = "DisplayName";
        internal const string EXCHANGE_ATTR_DISTINGUISHED_NAME = "DistinguishedName";
        internal const string EXCHANGE_ATTR_SAM_ACCOUNT_NAME = "SamAccountName";
        internal const string EXCHANGE_ATTR_USER_PRINCIPAL_NAME = "UserPrincipalName";
        internal const string EXCHANGE_ATTR_OBJECT_CATEGORY = "ObjectCategory";
        internal const string EXCHANGE_ATTR_ID = "Id";
        internal const string EXCHANGE_ATTR_EXCHANGE_OBJECT_ID = "ExchangeObjectId";
        internal const string EXCHANGE_ATTR_EXTERNAL_DIRECTORY_OBJECT_ID = "ExternalDirectoryObjectId";
        internal const string EXCHANGE_ATTR_ORGANIZATION_ID = "OrganizationId";
        internal const string EXCHANGE_ATTR_ORIGINATING_SERVER = "OriginatingServer";
        internal const string EXCHANGE_ATTR_RECIPIENT_TYPE = "RecipientType";
        internal const string EXCHANGE_ATTR_RECIPIENT_DETAILS = "RecipientTypeDetails";
        internal const string EXCHANGE_ATTR_SID = "Sid";
        internal const string EXCHANGE_ATTR_IS_DIR_SYNCED = "IsDirSynced";
    }
}
