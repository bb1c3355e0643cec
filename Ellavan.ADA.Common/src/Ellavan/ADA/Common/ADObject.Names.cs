namespace Ellavan.ADA.Common
{
    public partial class ADObject
    {
        public const string PROPERTY_GUID = ADProp.ObjectGUID;
        /// <summary>The DN property key (023 SecurityDescriptorHelper).</summary>
        public const string g_strDN = ADProp.DistinguishedName;
    }

    /// <summary>
    /// The directory attribute names that the callers read through ADProp (LDAP display names).
    /// </summary>
    public partial class ADProp
    {
        public const string CN = "cn";
        public const string DisplayName = "displayName";
        public const string DistinguishedName = "distinguishedName";
        public const string Enabled = "enabled";
        public const string LockoutTime = "lockoutTime";
        public const string Member = "member";
        public const string MemberOf = "memberOf";
        public const string Name = "name";
        public const string ObjectClass = "objectClass";
        public const string ObjectGUID = "objectGUID";
        public const string ObjectSid = "objectSid";
        public const string PrimaryGroupId = "primaryGroupID";
        public const string UserAccountControl = "userAccountControl";
        public const string whenChanged = "whenChanged";
        public const string whenCreated = "whenCreated";
        public const string PROP_GROUP_TYPE = "groupType";
        public const string PROP_OBJECTCLASS = ObjectClass;
        public const string PROP_WHENCHANGED = whenChanged;
    }
}
