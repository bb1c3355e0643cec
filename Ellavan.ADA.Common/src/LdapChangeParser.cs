/*
 * Turns a directory synchronization search entry into one add-type change record whose details
 * hold the entry's attribute values as strings. ProcessObjectChange fills the record's identity
 * fields from the entry and re-reads the object through GetObjectAndModifyChanges to get its
 * class, SID and group type. It then builds one detail per attribute through CreateDetail, which
 * stamps the detail and asks ApplySchemaInfo for the multi-value flag and syntax. Values are
 * formatted by a formatter built from the schema passed to the constructor. A final row carrying
 * the current UTC time is appended to every record.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.DirectoryServices.Protocols;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.ActiveDirectoryServices;
using Ellavan.Common.ActiveDirectory;
using Ellavan.Common.Services;

/// <summary>
/// Builds change records from directory synchronization search results.
/// </summary>
internal sealed class LdapChangeParser : IChangeHandler
{
    private readonly ActiveDirectorySchema schema;
    /// <summary>
    /// Built once in the constructor from the same schema that ApplySchemaInfo searches.
    /// </summary>
    private readonly LdapValueFormatter byteToStrAdapter;

    /// <summary>
    /// Initializes a new instance of the <see cref="LdapChangeParser"/> type.
    /// </summary>
    /// <param name="connection">active direcatory connection instance</param>
    /// <param name="schema">schema</param>
    public LdapChangeParser(LdapConnection connection, ActiveDirectorySchema schema)
        : base(connection)
    {
        this.byteToStrAdapter = new LdapValueFormatter(schema);
        this.schema = schema;
    }

    /// <summary>
    /// Attributes asked for when the object is re-read; the returned entry feeds GetObjectClass,
    /// GetSid and the groupType check.
    /// </summary>
    private static readonly string[] ADAdditionalProperties = new[] { "distinguishedName", "objectClass", "groupType" };

    /// <summary>
    /// Creates a list of changes containing the result of item adding.
    /// </summary>
    /// <param name="srEntry">A source directory data entry.</param>
    /// <returns>A list of changes extracted from a given entry.</returns>
    public override IList<ADChangeElem> ProcessObjectChange(SearchResultEntry srEntry)
    {

        // object was probably created; we have to create all property rows for this object
        var adChangeElem = new ADChangeElem();
        adChangeElem.DistinguishedName = srEntry.DistinguishedName;
        // For an add, the previous and current names are the same value.
        adChangeElem.PreviousDistinguishedName = adChangeElem.DistinguishedName;
        adChangeElem.Name = new DistinguishedName(srEntry.DistinguishedName).Value;
        adChangeElem.ctChangeType = ChangeType.Add;
        // The canonical path is computed once and copied into the old path, so the comparer's
        // second and third keys are equal for an add.
        adChangeElem.strObjectPath_New = this.GetCanonicalName(srEntry.DistinguishedName);
        adChangeElem.strObjectPath = adChangeElem.strObjectPath_New;

        // Uses the first objectGUID value as raw bytes; an entry without objectGUID, or with a
        // value that is not 16 bytes, fails here.
        var objGuid = new Guid((byte[])srEntry.Attributes["objectGUID"].GetValues(typeof(byte[]))[0]);

        // Format "N" gives 32 hex digits with no hyphens; this string is the comparer's first sort
        // key.
        adChangeElem.strObjectGuid = objGuid.ToString("N");

        var entryMods = this.GetObjectAndModifyChanges(srEntry.DistinguishedName, objGuid, LdapChangeParser.ADAdditionalProperties);
        // A missing entry is only traced: GetObjectClass and GetSid still receive null, and the
        // groupType branch below checks for it.
        if (entryMods == null)
        {
            Trace.TraceWarning("Can't find required#2 objectGUID of [{0}]", objGuid);
        }


        adChangeElem.strObjectType = this.GetObjectClass(entryMods);
        adChangeElem.ObjectSid = this.GetSid(entryMods);
        adChangeElem.when = System.DateTime.UtcNow;

        // WhenChanged is derived from the same timestamp as when, so the two agree.
        adChangeElem.WhenChanged = convertTiDatetoUTCString(adChangeElem.when);

        // Only for the object type equal to this resource string is groupType read and mapped to a
        // schema type name.
        if (adChangeElem.strObjectType == ResourceStrings.GetString(-1403016126))
        {
            if (entryMods != null && entryMods.Attributes.Contains("groupType"))
            {
                // Only the first groupType value is used; it is also kept as a read-write property
                // under the name groupType.
                string text = entryMods.Attributes["groupType"][0].ToString();
                adChangeElem.strObjectTypeInSchema = Ellavan.ADA.Common.ActiveDirectoryServices.LDAPOperations.nwGroupType.ProcessGroupType(text);
                adChangeElem.htRWObjProps.Add("groupType", new ADProp("groupType", text));
            }
        }

        if (srEntry.Attributes.Values != null)
        {
            foreach (DirectoryAttribute modification in srEntry.Attributes.Values)
            {
                // objectGUID and objectClass get no detail: the GUID is already on the record and
                // the class comes from the re-read entry.
                if (!modification.Name.EqualsOrdinalIgnoreCase("objectGUID") &&
                    !modification.Name.EqualsOrdinalIgnoreCase("objectClass"))
                {
                    ADChangeDetails current_Detail = null;

                    // When a name contains this marker, only the text before the marker's first
                    // occurrence becomes the detail's property name.
                    if (modification.Name.Contains(ResourceStrings.GetString(-1402995346)))
                    {
                        int controlCharIndex = modification.Name.IndexOf(ResourceStrings.GetString(-1402995346), StringComparison.OrdinalIgnoreCase);

                        // control character found; this is MAYBE a change of minor value in multi-valued attribute
                        var temp_AttrName = modification.Name.Substring(0, controlCharIndex);
                        // A name that ends with either of these two suffixes marks the detail as
                        // incremental.
                        bool is_Incremental = modification.Name.EndsWith(ResourceStrings.GetString(-1403040682))
                                              || modification.Name.EndsWith(ResourceStrings.GetString(-1403040665));

                        current_Detail = this.CreateDetail(temp_AttrName, is_Incremental);
                        adChangeElem.arrDetails.Add(current_Detail);

                        // A name holding the first suffix anywhere fills the old-value fields;
                        // every other marked name fills the new-value fields.
                        if (modification.Name.Contains(ResourceStrings.GetString(-1403040682)))
                        {
                            current_Detail.strOldVal = this.byteToStrAdapter.FormatAttribute(modification);
                            current_Detail.strOldValOrigin = current_Detail.strOldVal;
                        }
                        else
                        {
                            current_Detail.strNewVal = this.byteToStrAdapter.FormatAttribute(modification);
                            current_Detail.strNewValOrigin = current_Detail.strNewVal;
                        }
                    }
                    else
                    {
                        // A plain attribute name gives a non-incremental detail whose formatted
                        // value is stored as the new value.
                        current_Detail = this.CreateDetail(modification.Name, false);
                        adChangeElem.arrDetails.Add(current_Detail);
                        current_Detail.strNewVal = this.byteToStrAdapter.FormatAttribute(modification);
                        current_Detail.strNewValOrigin = current_Detail.strNewVal;
                    }
                }
            }
        }

        // The extra row, named by a resource string, has the same current UTC time as both its old
        // and new value.
        ADChangeDetails addReplicationRow = new ADChangeDetails { strPropName = ResourceStrings.GetString(-1403040652) };
        addReplicationRow.strPropName_Full = addReplicationRow.strPropName;
        addReplicationRow.strNewVal = convertTiDatetoUTCString(DateTime.Now.ToUniversalTime());
        addReplicationRow.strNewValOrigin = addReplicationRow.strNewVal;
        addReplicationRow.strOldVal = addReplicationRow.strNewVal;
        addReplicationRow.strOldVal_Full = addReplicationRow.strNewVal;
        addReplicationRow.strOldValOrigin = addReplicationRow.strNewVal;

        adChangeElem.arrDetails.Add(addReplicationRow);

        // The result always holds exactly one record.
        return new List<ADChangeElem>
                   {
            adChangeElem
                   };
    }

    /// <summary>
    /// Gets a small quantity of data about a given attibute name.
    /// </summary>
    /// <param name="attributeName">Attribute name.</param>
    /// <param name="isIncremental">Indicates whether a given attribute is multi-valued or not.</param>
    /// <returns>Attribute state, type and value details.</returns>
    protected ADChangeDetails CreateDetail(string attributeName, bool isIncremental)
    {
        var result = new ADChangeDetails
        {
            strPropName = attributeName
        };
        // The full name starts equal to the short name.
        result.strPropName_Full = result.strPropName;
        // The return value is ignored; for an attribute the schema does not know, bMulti and
        // ADSyntax keep their defaults.
        this.ApplySchemaInfo(result);

        result.IncrementalValue = isIncremental;
        // Every detail made here is flagged as coming from directory synchronization.
        result.bIsDirSync = true;
        result.when = System.DateTime.UtcNow;

        return result;
    }

    /// <summary>
    /// Updates multi-value flag and syntax of ADChangeDetails from the schema.
    /// </summary>
    /// <param name="attrState">Attribute state instance.</param>
    /// <returns>Whether the attribute was found in the schema.</returns>
    protected bool ApplySchemaInfo(ADChangeDetails attrState)
    {
        // The lookup uses the short property name; when it finds nothing, attrState is left
        // unchanged and false is returned.
        SchemaProperty searchProp = this.schema.FindProperty(attrState.strPropName);
        if (searchProp == null)
        {
            return false;
        }

        // bMulti is the inverse of IsSingleValued.
        attrState.bMulti = (searchProp.IsSingleValued == false);
        attrState.ADSyntax = searchProp.Syntax;

        return true;
    }
}
