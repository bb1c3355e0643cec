namespace Ellavan.ADA.Common
{
    /// <summary>
    /// The property names the license counters and snapshot readers read from a directory object's properties; each
    /// constant names the attribute its name ends with.
    /// </summary>
    public partial class ADAttributes
    {
        public const string Name_distinguishedName = "distinguishedName";
        public const string Name_groupType = "groupType";
        public const string Name_userAccountControl = "userAccountControl";
        public const string Name_isLicensedMailbox = "isLicensedMailbox";
        public const string ObjectClass = "objectClass";
    }
}
