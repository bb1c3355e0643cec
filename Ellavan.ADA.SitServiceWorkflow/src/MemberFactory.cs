/*
 * Builds BasicMember records from an object's property context, copying only the properties named
 * as keys of the SchemeMappings extended map. The object's class value is turned into an object
 * type. The SID property is stored as a SID string, either supplied by the caller or computed from
 * snapshot bytes. Display name also pulls in DISTINGUISHED_NAME_PROP, SIT_LEGACYEXCHANGEDN_PROP is
 * never copied, and SIT_PRIMARYGROUPTOKEN_PROP is read from a different property name. A further
 * overload builds a member holding only the id and, if mapped, the SID.
 */
using Ellavan.ADA.AicIntegration;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.ADA.SitServiceWorkflow;
using System;
using System.Security.Principal;

internal sealed class MemberFactory : IMemberCreator
{
    private readonly SchemeMappings mSchemeMappings;

    public MemberFactory(SchemeMappings schemeMappings)
    {
        mSchemeMappings = schemeMappings;
    }

    public BasicMember Create(IObjectPropertiesContext propertiesContext)
    {
        return Create(propertiesContext, null);
    }

    public BasicMember Create(IObjectPropertiesContext propertiesContext, string prebuiltOpid)
    {
        BasicMember member = new BasicMember();
        member.ObjectGuid = propertiesContext.ObjectId;

        string objectClass = propertiesContext.GetPropertyValue(TACTConstant.SIT_OBJECTCLASS_PROP_NAME);

        // A null or empty class gives an empty type without calling TypeManager.
        member.ObjectType = String.IsNullOrEmpty(objectClass) ? String.Empty : TypeManager.GetObjectType(objectClass);

        foreach (string propertyName in mSchemeMappings.GetExtendedMap().Keys)
        {
            if (string.Equals(propertyName, ADAICConsts.AD_OBJECT_SID_PROP, StringComparison.OrdinalIgnoreCase))
            {
                // The SID string is computed at most once per call and then reused.
                // SecurityIdentifier(bytes, 0).Value gives the standard S-1-... text form.
                if (prebuiltOpid == null) // computing SID
                {
                    byte[] sid = SidHelper.GetSnapshotSidBytes(propertiesContext.GetPropertyValue(ADAICConsts.AD_OBJECT_SID_PROP));
                    prebuiltOpid = new SecurityIdentifier(sid, 0).Value;
                }
                member.Properties[ADAICConsts.AD_OBJECT_SID_PROP] = prebuiltOpid;
                continue;
            }
            if (string.Equals(propertyName, ADAICConsts.SIT_DISPLAYNAME_PROP, StringComparison.OrdinalIgnoreCase))
            {

                // Display name also brings in the distinguished name unless it is already stored.
                // The code then falls through and copies display name itself further down.
                FillDefaultProp(member, ADAICConsts.DISTINGUISHED_NAME_PROP, propertiesContext);
            }

            if (string.Equals(propertyName, ADAICConsts.SIT_LEGACYEXCHANGEDN_PROP, StringComparison.OrdinalIgnoreCase))
            {
                // This property is left out of the member entirely.
                continue;
            }
            else
            {
                if (string.Equals(propertyName, ADAICConsts.DISTINGUISHED_NAME_PROP, StringComparison.OrdinalIgnoreCase))
                {
                    FillDefaultProp(member, propertyName, propertiesContext);
                }

                if (string.Equals(propertyName, ADAICConsts.SIT_PRIMARYGROUPTOKEN_PROP, StringComparison.OrdinalIgnoreCase))
                {
                    // The value is read from GROUP_PRIMARY_GROUP_TOKEN but stored under
                    // SIT_PRIMARYGROUPTOKEN_PROP. This happens only when the member has no entry
                    // under GROUP_PRIMARY_GROUP_TOKEN.
                    if (!member.Properties.ContainsKey(ADAICConsts.GROUP_PRIMARY_GROUP_TOKEN))
                    {
                        member.Properties[ADAICConsts.SIT_PRIMARYGROUPTOKEN_PROP] = propertiesContext.GetPropertyValue(ADAICConsts.GROUP_PRIMARY_GROUP_TOKEN);
                    }
                }
                else
                {
                    FillInPropNamePropertyValue(member, propertyName, propertiesContext);
                }
            }
        }
        return member;
    }

    public BasicMember Create(Guid objectId, string opid)
    {
        BasicMember member = new BasicMember();
        member.ObjectGuid = objectId;

        // Only the SID is set, and only when the extended map names it; every other property stays
        // absent.
        if (mSchemeMappings.GetExtendedMap().ContainsKey(ADAICConsts.AD_OBJECT_SID_PROP))
        {
            member.Properties[ADAICConsts.AD_OBJECT_SID_PROP] = opid;
        }

        return member;
    }

    private static void FillDefaultProp(BasicMember member, string defaultProp, IObjectPropertiesContext propertiesContext)
    {
        if (!member.Properties.ContainsKey(defaultProp))
        {
            FillInPropNamePropertyValue(member, defaultProp, propertiesContext);
        }
    }

    private static void FillInPropNamePropertyValue(BasicMember member, string propName, IObjectPropertiesContext propertiesContext)
    {
        string propValue;
        // A property the context lacks is skipped rather than stored as null or empty. Interning
        // the name lets all members built here share one string instance per key.
        if (propertiesContext.TryGetPropertyValue(propName, out propValue))
        {
            propName = String.Intern(propName);
            member.Properties[propName] = propValue;
        }
    }
}
