namespace Ellavan.Common.Services.FileSystem
{
    /// <summary>
    /// Missing from the tree; written from its callers (115's UnmappedPrincipalsSnapshot and
    /// UnifiedGroupMembershipSnapshot): the index names that file-database stores are opened with.
    /// </summary>
    public static class TableSchemaKeys
    {
        /// <summary>The name index (115 NotResolvedObjectStorageFactory.NameMapIndex).</summary>
        public const string NAME_UNIQUE = "namemap";

        /// <summary>The object-id index (102 Office365GroupStorageFactory.IdentityMapIndex).</summary>
        public const string OBJECT_ID = "idmap";
    }
}
