/*
 * Turns one LDAP search result entry into a single ADChangeElem recorded as an Add. It copies the
 * entry's names and paths, then reads the object again by DN and GUID to get its class, SID and,
 * when needed, its group type. It stamps the current UTC time as the change time. Each returned
 * attribute becomes one change detail, with its value formatted by an LdapValueFormatter built
 * from the schema.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.DirectoryServices.Protocols;
using System.Linq;

using Ellavan.ADA.Common;
using Ellavan.ADA.Common.ActiveDirectoryServices;
using Ellavan.Common.ActiveDirectory;
using Ellavan.Common.Services;

internal sealed class LdapChangeElemBuilder : IChangeHandler
{
    /// <summary>
    /// Built from the schema in the constructor and reused for every attribute value.
    /// </summary>
    private readonly LdapValueFormatter _ValueFormatter;
    public LdapChangeElemBuilder(LdapConnection connection, ActiveDirectorySchema schema)
        : base(connection)
    {
        _ValueFormatter = new LdapValueFormatter(schema);
    }

    private static readonly string[] RequestedAttrs = new string[]
    {
        ADProp.PROP_OBJECTCLASS,
        WellKnownAttributes.ObjectGuid
    };

    public override IList<ADChangeElem> ProcessObjectChange(SearchResultEntry searchResultEntry)
    {
        ADChangeElem adChElem;
        adChElem = new ADChangeElem();

        adChElem.DistinguishedName = searchResultEntry.DistinguishedName;
        // For an Add, the previous name is the same as the current one.
        adChElem.PreviousDistinguishedName = adChElem.DistinguishedName;
        adChElem.Name = new DistinguishedName(searchResultEntry.DistinguishedName).Value;
        adChElem.strObjectPath_New = GetCanonicalName(searchResultEntry.DistinguishedName);
        adChElem.strObjectPath = adChElem.strObjectPath_New;

        adChElem.ctChangeType = Ellavan.ADA.AuditDataModel.ChangeType.Add;

        // The GUID is built from the first byte-array value of the GUID attribute. The "B" format
        // writes it in braces.
        Guid guid = new Guid((byte[])searchResultEntry.Attributes[ADObject.PROPERTY_GUID].GetValues(typeof(byte[]))[0]);
        adChElem.strObjectGuid = guid.ToString("B");


        string[] attrs = RequestedAttrs;

        // If the entry has no groupType, it is added to the attributes read again, so a group's
        // type can still come from the second read.
        if (!searchResultEntry.Attributes.Contains(ADProp.PROP_GROUP_TYPE))
            attrs = new string[]
            {
                ADProp.PROP_OBJECTCLASS,
                WellKnownAttributes.ObjectGuid,
                ADProp.PROP_GROUP_TYPE
            };

        SearchResultEntry se = GetObjectAndModifyChanges(searchResultEntry.DistinguishedName, guid, attrs);
        // A missing object is only traced here and processing goes on.
        if (se == null)
            Trace.TraceWarning(ResourceStrings.GetString(-1403031110), guid);
        adChElem.strObjectType = GetObjectClass(se);
        adChElem.ObjectSid = GetSid(se);
        // The entry's own groupType is preferred, and the re-read entry is used only when the
        // entry lacks one.
        SearchResultEntry groupTypeSource = searchResultEntry.Attributes.Contains(ADProp.PROP_GROUP_TYPE) ? searchResultEntry : se;
        if (adChElem.strObjectType == GlobalRegistry.NetwConstGrp && null != groupTypeSource && groupTypeSource.Attributes.Contains(ADProp.PROP_GROUP_TYPE))
        {
            string type = groupTypeSource.Attributes[ADProp.PROP_GROUP_TYPE][0].ToString();
            adChElem.strObjectTypeInSchema = Ellavan.ADA.Common.ActiveDirectoryServices.LDAPOperations.nwGroupType.ProcessGroupType(type);
            adChElem.htRWObjProps.Add(ADProp.PROP_GROUP_TYPE, new ADProp(ADProp.PROP_GROUP_TYPE, type));
        }

        // The change time is the time of processing, not a value read from the directory.
        adChElem.when = System.DateTime.UtcNow;
        adChElem.WhenChanged = convertTiDatetoUTCString(adChElem.when);

        ADProp adWhenChanged = new ADProp(ADProp.PROP_WHENCHANGED, adChElem.WhenChanged);
        adChElem.htRWObjProps[ADProp.PROP_WHENCHANGED] = adWhenChanged;

        if (searchResultEntry.Attributes.Values != null)
        {
            foreach (DirectoryAttribute attr in searchResultEntry.Attributes.Values)
            {
                // GUID and lastLogonTimestamp are left out of the change details.
                if (attr.Name.EqualsOrdinalIgnoreCase(ADObject.PROPERTY_GUID) ||
                    attr.Name.EqualsOrdinalIgnoreCase(WellKnownAttributes.LastLogonTimestamp))
                {
                    continue;
                }
                ADChangeDetails acd = new ADChangeDetails();
                // Strips a ranged-retrieval suffix, so "member;range=0-1499" becomes "member".
                // Because the check is idx > 0, a name that starts with ";range" is kept whole.
                int idx = attr.Name.IndexOf(";range", System.StringComparison.OrdinalIgnoreCase);
                string propName = idx > 0 ? attr.Name.Substring(0, idx) : attr.Name;
                acd.strPropName = propName;
                acd.strPropName_Full = acd.strPropName;

                acd.strNewVal = _ValueFormatter.FormatAttribute(attr);
                acd.strNewValOrigin = acd.strNewVal;

                adChElem.arrDetails.Add(acd);
            }
        }
        return new List<ADChangeElem> { adChElem };
    }
}
