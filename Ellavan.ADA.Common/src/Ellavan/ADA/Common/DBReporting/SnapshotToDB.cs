/*
 * Turns one parsed ADObject into a ConfRepObject for the state-in-time upload, or returns null
 * when the object has no GUID or its type or path is on an omit list. The object gets a name
 * property from the unescaped canonical name, then any extra properties from the creator. Next
 * come its own properties: those that pass the property omit list, plus a fixed set that always
 * passes, each run through the attribute processor. Users lacking sAMAccountName get an empty one.
 * Groups get a membership reference built from the membership provider.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Ellavan.ADA.ActiveDirectory.Services;
using Ellavan.ADA.Common.ActiveDirectory;
using Ellavan.ADA.Common.EllavanLists;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.ADA.Common.Utils;
using Ellavan.Common;
using Ellavan.Common.ActiveDirectory;
using Ellavan.Common.Services;
using Ellavan.Common.StateInTimeUpload;
using Ellavan.ADA.Common.MembershipTracking;


namespace Ellavan.ADA.Common.DBReporting
{

    /// <summary>
    /// Converts Active Directory snapshot objects to state-in-time database objects
    /// </summary>
    public class SnapshotToDB : ISnapshotToDbProcessor
    {
        /// <summary>
        /// The three omit lists come from the provider once, at construction, and are only read
        /// afterwards.
        /// </summary>
        private readonly IOmitContainer _omitProperties;
        private readonly IOmitContainer _omitPaths;
        private readonly IOmitContainer _omitObjects;
        
        private readonly string _domainName;
        private readonly ActiveDirectorySchema _schema;
        private readonly IReadContextHandler _readContextHandler;
        private readonly IAttributeProcessor _attributeProcessor;
        private readonly IAdditionalPropertiesCreator _additionalPropertiesCreator;
        private readonly IMembershipProvider _membershipProvider;
        /// <summary>
        /// Unescapes the canonical name used as the object-name value.
        /// </summary>
        private readonly CommonEscaper _canonicalEscaper = CanonicalNameEscaperFactory.Create();

		/// <summary>
		/// Initializes a new instance of the <see cref="SnapshotToDB"/> class.
        /// </summary>
        public SnapshotToDB(string domainName, ActiveDirectorySchema schema, IMembershipProvider membershipProvider, IAttributeProcessor attributeProcessor, IOmitListProvider omitProvider, IAdditionalPropertiesCreator additionalPropertiesCreator = null, IReadContextHandler readContextHandler = null)
        {
            _domainName = domainName;

            // With no provider given, a default omit-list provider built for this domain is used.
            if (omitProvider == null)
                omitProvider = new DefaultSitOmitListProvider(_domainName);

            _omitProperties = omitProvider.GetPropertiesContainer();
            _omitObjects = omitProvider.GetObjectContainer();
            _omitPaths = omitProvider.GetPathContainer();

            _schema = schema;
            
            _membershipProvider = membershipProvider;
            _attributeProcessor = attributeProcessor;
            // A stub replaces a missing creator, so the additional-properties loop needs no null
            // check.
            _additionalPropertiesCreator = additionalPropertiesCreator ?? new AdditionalPropertiesCreatorStub();
            // This may stay null; it is only called through the null-conditional call below.
            _readContextHandler = readContextHandler;

        }

        /// <summary>
        /// Creates the IConfRepObject structure from string representation of object properties
        /// Filters out the object by type and the object path
        /// </summary>
        public IConfRepObject GetADObject(ADObject adO)
        {
            ConfRepObject obi = null;

            string objectType = adO.m_strObjectType;
            string guid = adO.m_guid;


            // An object with a null or empty GUID is never converted and falls through to the
            // final return null.
            if (!string.IsNullOrEmpty(guid))
            {
                if (_omitObjects.Contains(objectType))
                    return null;

                var objectPath = adO.m_strObjectPath;
                // A listed path drops the object unless its type is a container, compared ignoring
                // case, so containers on omitted paths are still kept.
                if (_omitPaths.Contains(objectPath) && !string.Equals(objectType, ADConst.ADObject.OBJECT_TYPE_CONTAINER, StringComparison.OrdinalIgnoreCase))
                    return null;

                ObjPropReadContextAdObjectWrap readContextAdObject = new ObjPropReadContextAdObjectWrap(adO);
                // The optional handler gets a wrapper around the object before any ConfRepObject
                // is built from it.
                _readContextHandler?.Process(readContextAdObject);

                // Every object from this instance gets an item derived from the same domain name,
                // and keeps the GUID, type and path of the parsed object.
                obi = new ConfRepObject
                {
                    Item = new ConfRepItem(SitDatabaseHelper.GetFullItemName(_domainName)),
                    ObjectGUID = guid,
                    ObjectType = objectType,
                    ObjectPath = objectPath
                };

                // Object-Name
                obi.PropertyValues.Add(
                    new ConfRepPropertyValue(obi.Session, obi.Item, objectType, wks_constants.PROPERTY_NAME,
                    AttributeProcessorServices.GetNameOrSourceName(_attributeProcessor, adO.m_strObjectType, wks_constants.PROPERTY_NAME),
                        true, guid, _canonicalEscaper.Unescape(adO.CanonicalName), string.Empty));

                // some additional properties
                foreach (var additionalProperty in _additionalPropertiesCreator.CreateAdditionalProperties(adO))
                {
                    // Additional properties are filtered by the same type-and-name omit list as
                    // the object's own properties.
                    if (_omitProperties.Contains(objectType, additionalProperty.Name))
                        continue;

                    ConfRepPropertyValue confRepPropertyValue = new ConfRepPropertyValue(
                        obi.Session,
                        obi.Item,
                        objectType,
                        additionalProperty.Name,
                        AttributeProcessorServices.GetNameOrSourceName(_attributeProcessor, adO.m_strObjectType, additionalProperty.Name),
                        additionalProperty.SingleValued,
                        guid,
                        additionalProperty.Value,
                        string.Empty);
                    obi.PropertyValues.Add(confRepPropertyValue);
                }


                // Records whether sAMAccountName occurs among the object's own properties. The
                // match is ordinal and case-sensitive, unlike most comparisons below, and it is
                // made before omit filtering.
                bool bSamAddedFlag = false;
                foreach (System.Collections.DictionaryEntry de in adO.m_arrProps)
                {
                    try
                    {
                        ADProp propertyValue = (ADProp)de.Value;
                        if (!bSamAddedFlag)
                        {
                            bSamAddedFlag = string.Equals(propertyValue.m_name, wks_constants.PROPERTY_SAM_ACCOUNT_NAME);
                        }

                        // A property is kept when it is not omitted for this type, or regardless
                        // of the omit list when it is one of the names below. Those are the edited
                        // object GUID, the path, the trustee SID, and, on trust objects only, the
                        // two-way trust property; all are compared ignoring case.
                        if (!_omitProperties.Contains(objectType, propertyValue.m_name)
                            ||
                            string.Compare(propertyValue.m_name, wks_constants.PROPERTY_EDITED_OBJECT_GUID, true) == 0
                            ||
                            string.Compare(propertyValue.m_name, wks_constants.PROPERTY_PATH, true) == 0
                            ||
                            string.Compare(propertyValue.m_name, wks_constants.PROPERTY_TRUSTEE_SID, true) == 0
                            ||
                            string.Compare(objectType, ADConst.Identifier.OBJECT_TYPE_TRUST, true) == 0 && string.Compare(propertyValue.m_name, wks_constants.PROPERTY_TWO_WAY_TRUST, true) == 0)
                        {
                            string name = propertyValue.m_name;
                            string value = propertyValue.m_value;

                            // The processor may rewrite both name and value. The rewritten name
                            // becomes the display name, while the original m_name stays the
                            // property's key.
                            _attributeProcessor.Process(adO.m_strObjectType, ref name, ref value);

                            // The schema is looked up by the original name, and a property missing
                            // from the schema is stored as single-valued.
                            var schemaProperty = _schema.FindProperty(propertyValue.m_name);

                            ConfRepPropertyValue confRepPropertyValue = new ConfRepPropertyValue(obi.Session, obi.Item, objectType, propertyValue.m_name,
                                name,
                                schemaProperty?.IsSingleValued ?? true,
                                guid, CharacterEscaper.UnescapeString(value), string.Empty);

                            obi.PropertyValues.Add(confRepPropertyValue);

                            // The two-way trust value becomes the object's name, and the objectSid
                            // value becomes its SID; both are matched on the original property
                            // name.
                            if (string.Compare(confRepPropertyValue.ObjectProperty.ObjectOriginalPropertyName, wks_constants.PROPERTY_TWO_WAY_TRUST, true) == 0)
                            {
                                obi.ObjectName = confRepPropertyValue.Value;
                            }
                            else if (string.Compare(confRepPropertyValue.ObjectProperty.ObjectOriginalPropertyName, wks_constants.PROPERTY_OBJECTSID, true) == 0)
                            {
                                obi.ObjectSid = confRepPropertyValue.Value;
                            }
                        }
                        else if (propertyValue.m_name.Equals(wks_constants.PROPERTY_EFFECTIVE_ACCESS))
                        {
                            //Adding the information about Effective permissions
                            ConfRepPropertyValue confRepPropertyValue = new ConfRepPropertyValue(obi.Session, obi.Item, objectType, propertyValue.m_name,
                                propertyValue.m_name,
                                true,
                                guid, propertyValue.m_value, string.Empty);
                            obi.MetaInformation.Add(confRepPropertyValue);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A property that fails is logged and skipped, and the object is still
                        // returned with the properties built so far.
                        Trace.TraceError("CommonObjectIterator.ParseObject path entry = {0} \r\n Error = {1} \r\n StackTrace = {2}", adO.m_strObjectPath, ex.Message, ex.StackTrace);
                    }
                }

                //Adding missing critical attributes
                if (!bSamAddedFlag && string.Equals(adO.m_strObjectType , ADConst.ADObject.OBJECT_TYPE_USER) && !_omitProperties.Contains(adO.m_strObjectType, wks_constants.PROPERTY_SAM_ACCOUNT_NAME))
                {
                    var value = string.Empty;
                    var name = wks_constants.PROPERTY_SAM_ACCOUNT_NAME;
                    _attributeProcessor.Process(adO.m_strObjectType, ref name, ref value);

                    var schemaProperty = _schema.FindProperty(wks_constants.PROPERTY_SAM_ACCOUNT_NAME);
                    ConfRepPropertyValue confRepPropertyValue = new ConfRepPropertyValue(obi.Session, obi.Item, objectType, wks_constants.PROPERTY_SAM_ACCOUNT_NAME,
                                AttributeProcessorServices.GetNameOrSourceName(_attributeProcessor, adO.m_strObjectType, wks_constants.PROPERTY_SAM_ACCOUNT_NAME),
                                schemaProperty?.IsSingleValued ?? true,
                                guid, value, string.Empty);

                    obi.PropertyValues.Add(confRepPropertyValue);
                }

                if (_membershipProvider != null)
                {
                    //Calculating transitive membership list and adding it for groups
                    string objectSid = adO.GetSid();
                    // Membership is built only for groups with a SID, and only when a membership
                    // provider was supplied.
                    if (!string.IsNullOrEmpty(objectSid) && objectType.EqualsOrdinalIgnoreCase(ADConst.ADObject.OBJECT_TYPE_GROUP))
                    {
                        var group = _membershipProvider.GetMembership(new System.Security.Principal.SecurityIdentifier(objectSid));
                        if (group != null && group.Members.Any())
                        {
                            List<SecurityPrincipal> addedSecurityPrincipalCollection = new List<SecurityPrincipal>();
                            foreach (var member in group.Members)
                            {
                                // User members are copied with PrimaryGroup set to this group's
                                // GUID, parsed from m_guid; other members keep only their GUID,
                                // SID and type.
                                if (member is User)
                                {
                                    addedSecurityPrincipalCollection.Add(new User()
                                    {
                                        Guid = member.Guid,
                                        Sid = member.Sid,
                                        ObjectType = member.ObjectType,
                                        PrimaryGroup = new Guid(adO.m_guid)
                                    });
                                }
                                else
                                {
                                    addedSecurityPrincipalCollection.Add(new SecurityPrincipal()
                                    {
                                        Guid = member.Guid,
                                        Sid = member.Sid,
                                        ObjectType = member.ObjectType

                                    });
                                }
                            }

                            // The members are attached as added principals of a Membership
                            // reference on this object, and only when the group has at least one
                            // member.
                            var membershipProperty = new ConfRepReferencedPropertyValue(
                                obi.Session,
                                obi.Item,
                                new ConfRepObjectType(obi.ObjectType),
                                new ConfRepObjectProperty(GeneralPropertyNames.Membership, GeneralPropertyNames.Membership, false),
                                obi.ObjectGUID);

                            membershipProperty.AddedPrincipals.AddRange(addedSecurityPrincipalCollection);

                            obi.ReferencedPropertyValues.Add(membershipProperty);
                        }

                    }
                }

                return obi;
            }
            return null;
        }
    }
}
