// Names of the AIC/SIT snapshot layer that this part reads and that are missing from the tree, written
// from their callers here (only the names they use). Directory property and class names are the
// lower-case LDAP names the snapshot keys use (as in 008's AicNames); the SIT-only property and file
// names are inferred from their constant names.
internal static class ADAICConsts
{
    public const string AD_OBJECT_SID_PROP = "objectsid";
    public const string AD_OBJECT_IDENTIFIER_PROP = "objectguid";
    public const string OBJECT_IDENTIFIER_PROP = "objectguid";
    public const string AD_OBJECT_CATEGORY_PROP = "objectcategory";
    public const string AD_OBJECT_CATEGORY_DOMAIN_DNS = "domainDNS";
    public const string AD_DOMAIN_DNS_OBJECT_TYPE = "domainDNS";
    public const string AD_PRIMARY_MEMBERSHIP = "primarygroupsid";
    public const string DISTINGUISHED_NAME_PROP = "distinguishedname";
    public const string MANAGED_BY_PROP = "managedby";
    public const string SYSTEM_CLASS_NAME_PROP = "systemclassname";
    public const string SIT_DISPLAYNAME_PROP = "displayname";
    public const string SIT_LEGACYEXCHANGEDN_PROP = "legacyexchangedn";
    public const string SIT_PRIMARYGROUPTOKEN_PROP = "sitprimarygrouptoken";
    public const string GROUP_PRIMARY_GROUP_TOKEN = "primarygrouptoken";
}

internal static class TACTConstant
{
    public const string SIT_OBJECTCLASS_PROP_NAME = "objectclass";
}

/// <summary>File names of the SIT database, its index and the object scheme in the SIT folder.</summary>
internal static class ADAICFiles
{
    public const string ADA_DB_FILE_NAME = "AdaSit.db";
    public const string ADA_TACT_INDEX_FILE_NAME = "AdaSitIndex.dat";
    public const string ADA_OBJECT_SCHEME_FILE_NAME = "Sit_Object_Scheme";
}

internal static class DataConverter
{
    /// <summary>Separator of a SID's parts ("S-1-5-21-1-2-3-513").</summary>
    public const string SID_SEPARATOR = "-";
}

/// <summary>
/// Property names GroupCreator reads from a group's snapshot object; the SIT-only names (parent DN,
/// its omit-list form, the read time of whenChanged) are inferred from their member names.
/// </summary>
internal static class theObjectSchema
{
    public const string ObjectSid = ADAICConsts.AD_OBJECT_SID_PROP;
    public const string ObjectGuid = ADAICConsts.AD_OBJECT_IDENTIFIER_PROP;
    public const string GroupType = "grouptype";
    public const string ParentDN = "parentdn";
    public const string OmitParentDN = "omitparentdn";
    public const string WhenChanged = "whenchanged";
    public const string ReadWhenChanged = "readwhenchanged";
}
