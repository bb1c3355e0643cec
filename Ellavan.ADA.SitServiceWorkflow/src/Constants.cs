// Names of this part that are missing from the tree, written from their callers here (only the names
// they use). Directory property names are the lower-case LDAP names the snapshot keys use; file names
// and the lock id are inferred from their constant names.
internal static class Constants
{
    /// <summary>Property names of an AD object in a snapshot.</summary>
    internal static class AD
    {
        public const string ObjectType = "objectclass";
        public const string ObjectDN = "distinguishedname";
    }

    /// <summary>Read from every object a calculation selects, for the trace of the selected objects.</summary>
    public const string AttributedObjectId = "objectguid";

    /// <summary>Value type of a scheme property that names none.</summary>
    public const string StringType = "text";

    /// <summary>Added to a scheme file's name to name its storage's lock.</summary>
    public const string BackupFileExtension = ".bak";

    /// <summary>Lock id of the SIT service updater's settings file.</summary>
    public const string DatUpdProgressFile = "SitServiceUpdaterProgress";

    public const string SitServiceUpdaterSettingsFileName = "SitServiceUpdaterSettings.xml";

    public const string SnapshotUpdatingSettingsFileName = "SnapshotUpdatingSettings.xml";
}

/// <summary>Property names of a snapshot object (the same keys as Constants.AD) and of AD attributes.</summary>
internal static class Attributes
{
    public const string ObjectType = Constants.AD.ObjectType;
    public const string Path = Constants.AD.ObjectDN;
    public const string MemberExtended = "memberextended";
    public const string USNChanged = "usnchanged";
    public const string UserCertificate = "usercertificate";
    public const string WhenChanged = "whenchanged";
    public const string PwdLastSet = "pwdlastset";
}

internal static class ObjectTypes
{
    /// <summary>The object type TypeManager gives a group.</summary>
    public const string Group = Ellavan.ADA.Common.TypeManager.Group;
}
