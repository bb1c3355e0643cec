namespace Ellavan.O365.MailboxPermissions
{
    /// <summary>
    /// Missing from the tree; written from its callers (RecipientStorageFactory,
    /// RoleGroupStorageFactory, MailboxStorageFactory): the names of the map files written beside a
    /// dump, so the writer and the readers open the same files. Named like the file-database
    /// indexes of the other factories here.
    /// </summary>
    public static class MapperIndexesRegistry
    {
        public const string NameMapIndex = "namemap";

        public const string UpnMapIndex = "upnmap";

        public const string SidMapIndex = "sidmap";

        public const string ExchIdMapIndex = "excidmap";
    }
}
