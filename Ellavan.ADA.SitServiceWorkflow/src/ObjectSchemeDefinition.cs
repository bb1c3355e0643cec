/*
 * Supplies SchemeLoader with a fixed object scheme: four text-typed properties from mSvProperties,
 * two guid-typed properties from mMvProperties, and one non-unique single-property index for each
 * of those six names. The scheme file and scheme names are constant strings, and all three tables
 * are static, so every instance describes the same scheme.
 */
using Ellavan.ADA.Common;
using Ellavan.ADA.AicIntegration;
using System.Collections.Generic;
using Ellavan.ADA.SitServiceWorkflow;

sealed class ObjectSchemeDefinition : SchemeLoader
{
    /// <summary>
    /// Each of the six indexes covers exactly one property, and that property also appears in one
    /// of the two maps below.
    /// </summary>
    private static readonly List<ObjectIndex> mIndices = new List<ObjectIndex>
    {
        new ObjectIndex { Properties = new List<string>{ ADAICConsts.OBJECT_IDENTIFIER_PROP }, Unique = false},
        new ObjectIndex { Properties = new List<string>{ ADAICConsts.MANAGED_BY_PROP }, Unique = false},
        new ObjectIndex { Properties = new List<string>{ TACTConstant.SIT_OBJECTCLASS_PROP_NAME }, Unique = false},
        new ObjectIndex { Properties = new List<string>{ ADAICConsts.AD_OBJECT_SID_PROP }, Unique = false},
        new ObjectIndex { Properties = new List<string>{ ADAICConsts.SYSTEM_CLASS_NAME_PROP }, Unique = false},
        new ObjectIndex { Properties = new List<string>{ ADAICConsts.SIT_DISPLAYNAME_PROP }, Unique = false}
    };

    private static readonly Dictionary<string, string> mMvProperties = new Dictionary<string, string>
    {
        { ADAICConsts.OBJECT_IDENTIFIER_PROP, "guid" },
        { ADAICConsts.MANAGED_BY_PROP, "guid" }
    };

    private static readonly Dictionary<string, string> mSvProperties = new Dictionary<string, string>
    {
        { ADAICConsts.AD_OBJECT_SID_PROP, "text" },
        { ADAICConsts.SYSTEM_CLASS_NAME_PROP, "text" },
        { TACTConstant.SIT_OBJECTCLASS_PROP_NAME, "text" },
        { ADAICConsts.SIT_DISPLAYNAME_PROP, "text" }
    };

    public ObjectSchemeDefinition(string destinationFolder) : base(destinationFolder)
    {
    }

    protected override string GetSchemeFileName()
    {
        return "Sit_Group_Relation";
    }

    protected override string GetSchemeName()
    {
        return "Sit_Group";
    }

    protected override ObjectScheme GetObjectScheme()
    {
        List<ObjectProperty> properties = new List<ObjectProperty>();
        // Only the text-typed map becomes scheme properties, each marked InObject with its type.
        // The guid-typed map reaches the base class through GetDefaultValues instead.
        foreach (KeyValuePair<string, string> kvp in GetValueTypeMap()) properties.Add(new ObjectProperty(kvp.Key, SchemeType.InObject, kvp.Value));

        ObjectScheme objectScheme = new ObjectScheme();
        objectScheme.Properties.AddRange(properties);
        objectScheme.Indexes.AddRange(GetObjectIndexes());
        return objectScheme;
    }

    protected override Dictionary<string, string> GetDefaultValues()
    {
        return GetDefaultValueMap();
    }

    /// <summary>
    /// These return the shared static collections themselves, so a change made by any caller is
    /// seen by every later caller and instance.
    /// </summary>
    public static List<ObjectIndex> GetObjectIndexes()
    {
        return mIndices;
    }

    public static Dictionary<string, string> GetDefaultValueMap()
    {
        return mMvProperties;
    }

    public static Dictionary<string, string> GetValueTypeMap()
    {
        return mSvProperties;
    }
}
