/*
 * Turns a batch of Active Directory change records into a flat list of IConfRepChange rows, each
 * stamped with the session date and the domain's item name. GetChangesList sends each record to a
 * handler by its change type. Modifications reuse the add path for their detail entries and then
 * emit rows from the record's property table. Additions also produce membership, creation-time and
 * creator-supplied extra rows. Deletions yield a single row. Data missing from a record is read
 * from the read-only real-time storage holder, or in one case from the global catalog, and most
 * per-detail failures are traced and skipped so the rest of the batch still converts.
 */
using Ellavan.ADA.ActiveDirectory.Services;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common.ActiveDirectory.ConfigurationReport;
using Ellavan.ADA.Common.EllavanLists;
using Ellavan.ADA.Common.Properties;
using Ellavan.ADA.Common.Resources;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.ADA.Common.Utils;
using Ellavan.Auditing.Services;
using Ellavan.Common.ActiveDirectory;
using Ellavan.Common.ActiveDirectory.AdConnectionFactory;
using Ellavan.Common.Services;
using Ellavan.Common.StateInTimeUpload;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.DirectoryServices.ActiveDirectory;
using System.Linq;
using System.Security.Principal;

namespace Ellavan.ADA.Common.DBReporting
{
    /// <summary>
    /// Holds per-session settings (date, domain, attribute processor, omit rules) fixed in the
    /// constructor and shared by every conversion method below.
    /// </summary>
    public class ChangesToDB
    {
        /// <summary>
        /// Decides which object-type and property-name pairs are left out of the output; consulted
        /// before most rows are created.
        /// </summary>
        private readonly IOmitContainer _omitPropertiesContainer;
        private readonly RealTimeReadOnlyStorageHolder _holder;
        /// <summary>
        /// Applied to distinguished names; its output becomes the value of ObjectGUID rows and is
        /// tested by ADsPathDetector.IsCanonicalName before a global catalog lookup.
        /// </summary>
        private readonly INameTranslator _nameTranslator = new DnToCnNameTranslator();
        /// <summary>
        /// Used only to build ObjectPath for the group rows produced from primaryGroupID values.
        /// </summary>
        private readonly INameTranslator _sourceNameTranslator = new DnToEllavanPathNameTranslator();
        /// <summary>
        /// Unescapes translated names before they are stored as row values.
        /// </summary>
        private readonly CommonEscaper _escaper = CanonicalNameEscaperFactory.Create();
        private readonly Ellavan.Common.ActiveDirectory.ActiveDirectorySchema _schema;
        /// <summary>
        /// Supplies extra computed properties from an ADObject built from the record; a stub is
        /// used when the caller gives none.
        /// </summary>
        private readonly IAdditionalPropertiesCreator _additionalPropertiesCreator;

        /// <summary>
        /// These three are assigned only in the constructor and never changed afterwards.
        /// </summary>
        private DateTime _sessionDate;
        private string _domainName;
        private IAttributeProcessor _processor;

        public ChangesToDB(DateTime dtSession, string domainName, Ellavan.Common.ActiveDirectory.ActiveDirectorySchema schema,
            RealTimeReadOnlyStorageHolder holder, IOmitContainer omitPropertiesContainer = null,
            IAdditionalPropertiesCreator additionalPropertiesCreator = null)
        {
            _sessionDate = dtSession;
            _domainName = domainName;
            // The processor rewrites property name and value pairs by reference and is also passed
            // to AttributeProcessorServices to resolve display names.
            _processor = new DirectoryAttributeProcessor(new ChangeBuilderAttributeProcessor(domainName));
            _holder = holder;
            _schema = schema;
            // A null omit container makes the constructor load one for this domain through
            // ListContainersLoader.
            if (omitPropertiesContainer != null)
            {
                _omitPropertiesContainer = omitPropertiesContainer;
            }
            else
            {
                Common.EllavanLists.ListContainersLoader loader = new Ellavan.ADA.Common.EllavanLists.ListContainersLoader(domainName, null);
                _omitPropertiesContainer = loader.OmitPropertyContainer();
            }
            if (additionalPropertiesCreator != null)
            {
                _additionalPropertiesCreator = additionalPropertiesCreator;
            }
            else
            {
                // With no creator supplied the stub is used, so later calls can invoke the creator
                // without a null check.
                _additionalPropertiesCreator = new AdditionalPropertiesCreatorStub();
            }
        }

        /// <summary>
        /// Casts Changes.changes to ArrayList and each element to ADChangeElem, so another
        /// collection type or element type throws InvalidCastException. Rows keep input order: all
        /// rows of the first record, then all rows of the second, and so on.
        /// </summary>
        public List<IConfRepChange> GetChangesList(ADChanges Changes)
        {
            ADChangeElem changeDetail;
            List<IConfRepChange> changesList = new List<IConfRepChange>();

            foreach (ADChangeElem ADChange in (ArrayList)Changes.changes)
            {
                changeDetail = ADChange;
                changesList.AddRange(GetSingeChanges(changeDetail));
            }
            return changesList;
        }

        /// <summary>
        /// Change types other than Modified, Added and Deleted fall through the switch and give an
        /// empty list.
        /// </summary>
        private IEnumerable<IConfRepChange> GetSingeChanges(ADChangeElem changeDetail)
        {
            List<IConfRepChange> changesAsStorageEventList = new List<IConfRepChange>();
            switch (changeDetail.ctChangeType)
            {
                case ChangeType.Modified:
                    changesAsStorageEventList.AddRange(GetModifyChanges(changeDetail));
                    break;
                case ChangeType.Added:
                    changesAsStorageEventList.AddRange(GetAddChange(changeDetail));
                    break;
                case ChangeType.Deleted:
                    // A deletion always maps to exactly one row.
                    changesAsStorageEventList.Add(GetDeleteChange(changeDetail));
                    break;
            }
            return changesAsStorageEventList;
        }

        /// <summary>
        /// Splits a semicolon-separated DN list, e.g. "CN=A,DC=x;CN=B,DC=x;" gives two DNs because
        /// empty entries are dropped. Each DN is looked up in the distinguished-name storage first
        /// and falls back to the global catalog. Unresolved DNs are skipped, so the result can be
        /// shorter than the input.
        /// </summary>
        private IEnumerable<Ellavan.ADA.ActiveDirectory.Services.SecurityPrincipal> GetSecurityPrincipals(string distinguishedNames)
        {
            List<Ellavan.ADA.ActiveDirectory.Services.SecurityPrincipal> securityPrincipals = new List<Ellavan.ADA.ActiveDirectory.Services.SecurityPrincipal>();

            string[] dns = distinguishedNames.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < dns.Length; i++)
            {
                string dn = dns[i];
                IObjectPropertiesContext objProps =
                    _holder.DistinguishedNameStorage.GetObjectProperties(dn)?.FirstOrDefault();
                if (objProps != null)
                {
                    // A storage hit gives both the Guid and the object type derived from
                    // objectClass.
                    securityPrincipals.Add(new Ellavan.ADA.ActiveDirectory.Services.SecurityPrincipal
                    {
                        Guid = objProps.ObjectId,
                        ObjectType = TypeManager.GetObjectType(objProps.GetPropertyValue(ADProp.ObjectClass))
                    });
                }
                else
                {
                    try
                    {
                        string dWithoutCmn;

                        // The global catalog is queried only when the translated name passes
                        // IsCanonicalName. The path is built from its out value and the original
                        // DN.
                        if (ADsPathDetector.IsCanonicalName(_nameTranslator.ConvertName(dn), out dWithoutCmn))
                        {
                            using (var ent = AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.GetDirectoryEntry("GC://" + dWithoutCmn + "/" + dn))
                            {
                                // Loads the entry from the directory, so an object that cannot be
                                // found fails here inside the try rather than later.
                                ent.RefreshCache();
                                // Principals found through the global catalog carry only a Guid;
                                // ObjectType is left unset.
                                securityPrincipals.Add(new Ellavan.ADA.ActiveDirectory.Services.SecurityPrincipal()
                                {
                                    Guid = ent.Guid
                                });
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Any failure, including name translation, drops just this DN and goes on
                        // with the next one.
                        Trace.TraceInformation("CH: Exception while getting object {0}: {1}", dn, e);
                    }
                }
            }

            return securityPrincipals;
        }

        /// <summary>
        /// Builds the user entry for primary-group rows. PrimaryGroup is the group's ObjectId, and
        /// null comes back only when no group context is given.
        /// </summary>
        private User GetUser(IObjectPropertiesContext objProps, Guid guid, string objectType)
        {
            if (objProps != null)
            {
                return new User()
                {
                    Guid = guid,
                    ObjectType = objectType,
                    PrimaryGroup =  objProps.ObjectId
                };
            }

            return null;
        }

        /// <summary>
        /// Event-sourced details are keyed by strOmitDetail, even when it is empty; all others use
        /// the full property name.
        /// </summary>
        private String GetPropValue(ADChangeDetails detail)
        {
            if (detail.bFromEvent)
            {
                return detail.strOmitDetail;
            }
            return detail.strPropName_Full;
        }

        /// <summary>
        /// Emits one row per usable detail, then membership and extra rows. rw caches the object's
        /// storage entry: it is loaded lazily for the first incremental DN detail and handed on to
        /// CreateAdditionalChanges.
        /// </summary>
        private IEnumerable<IConfRepChange> GetAddChange(ADChangeElem changeElem)
        {
            IEnumerable<IObjectPropertiesContext> rw = null;

            List<IConfRepChange> changeList = new List<IConfRepChange>();

            foreach (ADChangeDetails detail in changeElem.arrDetails)
            {
                // Details whose values are unknown produce no row here, and none in
                // CreateMembershipChanges or CreateAdditionalChanges either.
                if (detail.bValuesUnknown)
                {
                    continue;
                }

                if (_omitPropertiesContainer.Contains(changeElem.strObjectType, detail.strPropName_Full))
                {
                    continue;
                }

                // Name-only details are kept only for CN on group, group-policy-container or
                // control-access-right types, displayName on group or control-access-right types,
                // and distinguishedName (as the name or the omit detail) on group types. For
                // example, a name-only description detail on a group is skipped.
                if (detail.bShowOnlyPropName)
                {
                    if (!(((changeElem.strObjectType.Contains(ObjectClass.GroupMember) ||
                            changeElem.strObjectType.Contains(ObjectClass.GroupPolicyContainer) ||
                            changeElem.strObjectType.Contains(ObjectClass.ControlAccessRight)) && string.Compare(detail.strPropName_Full, ADProp.CN, true) == 0) ||
                            (changeElem.strObjectType.Contains(ObjectClass.GroupMember) ||
                            changeElem.strObjectType.Contains(ObjectClass.ControlAccessRight)) && string.Compare(detail.strPropName_Full, ADProp.DisplayName, true) == 0 ||
                            (changeElem.strObjectType.Contains(ObjectClass.GroupMember) &&
                            (string.Compare(detail.strPropName_Full, ADProp.DistinguishedName, true) == 0 || string.Compare(detail.strOmitDetail, ADProp.DistinguishedName, true) == 0))))
                    {
                        continue;
                    }
                }

                try
                {
                    string propValue = GetPropValue(detail);
                    string newValue = string.Empty;
                    string propName;

                    // For incremental DN-valued properties the detail holds only a delta, so the
                    // value is taken from storage and converted to a member path. If storage has
                    // no entry or value, newValue stays empty.
                    if (detail.IncrementalValue && detail.ADSyntax == ActiveDirectorySyntax.DN)
                    {
                        if (rw == null)
                        {
                            // Loaded once per record. A malformed GUID string throws a
                            // FormatException that the catch below traces, and rw stays null, so
                            // the next such detail tries again.
                            rw = _holder.Storage.GetObjectProperties(new Guid(changeElem.strObjectGuid));
                        }

                        if (rw != null && rw.Any())
                        {
                            string value = rw.First()
                                .GetPropertyValue(detail.strPropName_Full);
                            if (!string.IsNullOrEmpty(value))
                            {
                                newValue = StringFunctions.GroupMembersDNToPath(CharacterEscaper.UnescapeString(value));
                            }
                        }
                    }
                    else
                    {
                        // Name-only CN details on these types take the original new value.
                        if ((changeElem.strObjectType.Contains(ObjectClass.GroupMember) ||
                            changeElem.strObjectType.Contains(ObjectClass.GroupPolicyContainer) ||
                            changeElem.strObjectType.Contains(ObjectClass.ControlAccessRight)) &&
                            StringExtensions.EqualsCaseInsensitive(detail.strPropName_Full, ADProp.CN) && detail.bShowOnlyPropName)
                        {
                            newValue = detail.strNewValOrigin;
                        }
                        else if (detail.bFromEvent && !String.IsNullOrEmpty(detail.strNewVal))
                        {
                            newValue = detail.strNewVal;
                        }
                        else
                        {
                            newValue = detail.strNewValOrigin;
                        }
                    }

                    newValue = CharacterEscaper.UnescapeString(newValue);

                    propName = detail.strPropName_Full;
                    // The row's property name switches to strOmitDetail only for event-sourced,
                    // name-only details with a non-empty omit detail. propValue above can
                    // therefore differ from propName.
                    if (detail.bFromEvent && detail.bShowOnlyPropName && !string.IsNullOrEmpty(detail.strOmitDetail)) 
                    { 
                        propName = detail.strOmitDetail;
                    }

                    // The processor may rewrite both strings; the rewritten name becomes the
                    // display-name argument, while propValue stays the raw key.
                    _processor.Process(changeElem.strObjectType, ref propName, ref newValue);

                    // The old value is strOldVal_Full unescaped; this overload passes old before
                    // new.
                    var addChange = CreateChangeInstance(changeElem, propValue, propName,
                        CharacterEscaper.UnescapeString(detail.strOldVal_Full),
                        CharacterEscaper.UnescapeString(newValue));
                    changeList.Add(addChange);
                }
                catch (Exception ex)
                {
                    // Only the failing detail is lost; the loop continues with the next one.
                    Trace.TraceWarning("CH::GetObjectAddedChange - detail {0}: {1}", detail.strPropName_Full ?? string.Empty, ex.ToString());
                }
            }

            // Membership and additional rows always follow the per-detail rows, even when every
            // detail was skipped.
            changeList.AddRange(CreateMembershipChanges(changeElem));
            changeList.AddRange(CreateAdditionalChanges(changeElem, rw));
            return changeList;
        }

        /// <summary>
        /// Handles member, primaryGroupID and distinguishedName details, then adds one whenCreated
        /// row. Omit rules apply here only to the distinguishedName branch and the whenCreated row.
        /// </summary>
        private IEnumerable<IConfRepChange> CreateMembershipChanges(ADChangeElem changeElem)
        {
            List<IConfRepChange> changes = new List<IConfRepChange>();
            foreach (ADChangeDetails detail in changeElem.arrDetails)
            {
                if (detail.bValuesUnknown)
                {
                    continue;
                }

                try
                {
                    if (StringExtensions.EqualsCaseInsensitive(detail.strPropName_Full, ADProp.Member))
                    {
                        // A member detail needs at least one non-empty side. New values become
                        // added principals and old values removed principals; they are passed in
                        // fourth and fifth position, the same order the primary-group rows use
                        // (added first, removed second).
                        if (!string.IsNullOrEmpty(detail.strOldVal) || !string.IsNullOrEmpty(detail.strNewVal))
                        {
                            var propValue = GetPropValue(detail);
                            IEnumerable<Ellavan.ADA.ActiveDirectory.Services.SecurityPrincipal> addedMembers = null;
                            IEnumerable<Ellavan.ADA.ActiveDirectory.Services.SecurityPrincipal> removedMembers = null;
                            string name = null;

                            if (!string.IsNullOrEmpty(detail.strNewVal))
                            {
                                addedMembers = GetSecurityPrincipals(detail.strNewVal);
                            }
                            if (!string.IsNullOrEmpty(detail.strOldVal))
                            {
                                removedMembers = GetSecurityPrincipals(detail.strOldVal);
                            }

                            name = AttributeProcessorServices.GetNameOrSourceName(_processor, changeElem.strObjectType, propValue);
                            changes.Add(CreateChangeInstance(changeElem, propValue, name, addedMembers, removedMembers));
                        }
                    }
                    else if (Ellavan.Common.Services.StringExtensions.EqualsOrdinalIgnoreCase(detail.strPropName_Full, ADProp.PrimaryGroupId))
                    {
                        // Rebuilds the group SID from the object's account-domain SID plus the RID
                        // in the detail. For example, object S-1-5-21-1-2-3-1105 with RID 513
                        // gives S-1-5-21-1-2-3-513. A malformed SID throws, and the catch then
                        // drops this detail's remaining rows as well.
                        SecurityIdentifier groupSid = new SecurityIdentifier(new SecurityIdentifier(changeElem.ObjectSid).AccountDomainSid + "-" + detail.strNewVal);

                        IObjectPropertiesContext group = _holder
                            .SecurityIdentifierStorage.GetObjectProperties(groupSid)?
                            .FirstOrDefault();
                        if (group != null)
                        {
                            User user = GetUser(group, new Guid(changeElem.strObjectGuid), changeElem.strObjectType);
                            if (user != null)
                            {
                                // The row describes the group, not the changed object: type
                                // GroupMember, property member, and the user in the added slot.
                                changes.Add(new ConfRepChange(_sessionDate, SitDatabaseHelper.GetFullItemName(_domainName), (int)changeElem.ctChangeType,
                                    ObjectClass.GroupMember, ADProp.Member,
                                    AttributeProcessorServices.GetNameOrSourceName(_processor, changeElem.strObjectType, ADProp.Member),
                                    group.ObjectId.ToString("B"), new[] { user }, null)
                                {
                                    ObjectGUID = group.ObjectId.ToString("B"),
                                    ObjectName = group.GetPropertyValue(ADProp.Name), 
                                    ObjectPath = _sourceNameTranslator.ConvertName(group.GetPropertyValue(ADProp.DistinguishedName)),
                                    ObjectSid = groupSid.Value
                                });
                            }
                        }

                        // The same lookup for the previous primary group; here the user goes in
                        // the removed slot.
                        groupSid = new SecurityIdentifier(new SecurityIdentifier(changeElem.ObjectSid).AccountDomainSid + "-" + detail.strOldVal);

                        group = _holder
                            .SecurityIdentifierStorage.GetObjectProperties(groupSid)?
                            .FirstOrDefault();
                        if (group != null)
                        {
                            User user = GetUser(group, new Guid(changeElem.strObjectGuid), changeElem.strObjectType);
                            if (user != null)
                            {
                                changes.Add(new ConfRepChange(_sessionDate, SitDatabaseHelper.GetFullItemName(_domainName), (int)changeElem.ctChangeType,
                                    ObjectClass.GroupMember, ADProp.Member,
                                    AttributeProcessorServices.GetNameOrSourceName(_processor, changeElem.strObjectType, ADProp.Member),
                                    group.ObjectId.ToString("B"), null, new [] { user })
                                {
                                    ObjectGUID = group.ObjectId.ToString("B"),
                                    ObjectName = group.GetPropertyValue(ADProp.Name), 
                                    ObjectPath = _sourceNameTranslator.ConvertName(group.GetPropertyValue(ADProp.DistinguishedName)),
                                    ObjectSid = groupSid.Value
                                });
                            }
                        }
                    }
                    else if (Ellavan.Common.Services.StringExtensions.EqualsOrdinalIgnoreCase(detail.strPropName_Full, ADProp.DistinguishedName))
                    {
                        // A distinguishedName detail becomes a move or rename row on the
                        // ObjectGUID property carrying the new and previous names; it is skipped
                        // when ObjectGUID is omitted for the type.
                        if (_omitPropertiesContainer.Contains(changeElem.strObjectType, ADProp.ObjectGUID))
                        {
                            continue;
                        }

                        // ConvertDnToCanonName returns its input on failure, so unescaping always
                        // gets a string.
                        string escapedDn = ConvertDnToCanonName(changeElem.DistinguishedName);
                        string escapedPreviousDn = ConvertDnToCanonName(changeElem.PreviousDistinguishedName);
                        var parentChange = new ConfRepChange(_sessionDate, SitDatabaseHelper.GetFullItemName(_domainName), (int)changeElem.ctChangeType,
                            changeElem.strObjectType, ADProp.ObjectGUID,
                            AttributeProcessorServices.GetNameOrSourceName(_processor, changeElem.strObjectType, ADProp.ObjectGUID), true, changeElem.strObjectGuid,
                            _escaper.Unescape(escapedDn), _escaper.Unescape(escapedPreviousDn))
                        {
                            ObjectGUID = changeElem.strObjectGuid,
                            ObjectName = changeElem.Name,
                            ObjectPath = string.IsNullOrEmpty(changeElem.strObjectPath_New)
                                ? changeElem.strObjectPath
                                : changeElem.strObjectPath_New,
                            ObjectSid = changeElem.ObjectSid
                        };
                        changes.Add(parentChange);
                    }
                }
                catch (Exception ex)
                {
                    Trace.TraceWarning("CH::GetAddChangeMembershipChanges - detail {0}: {1}", detail.strPropName_Full ?? string.Empty, ex.ToString());
                }
            }

            // Stamps creation time from changeElem.when. This also runs for Modified records,
            // because GetModifyChanges reuses GetAddChange.
            if (!_omitPropertiesContainer.Contains(changeElem.strObjectType, ADProp.whenCreated))
            {
                var creationTime = DateTimeUtils.ToActiveDirectoryDateTimeString(changeElem.when);
                var name = AttributeProcessorServices.GetNameOrSourceName(_processor, changeElem.strObjectType, ADProp.whenCreated);
                changes.Add(CreateChangeInstance(changeElem, ADProp.whenCreated, name, string.Empty, creationTime));
            }

            return changes;
        }

        /// <summary>
        /// Builds an ADObject holding the record's new values and turns each property the creator
        /// returns into a row, unless IsOmitted rejects it.
        /// </summary>
        private IEnumerable<IConfRepChange> CreateAdditionalChanges(ADChangeElem changeElem, IEnumerable<IObjectPropertiesContext> rw)
        {
            List<IConfRepChange> addedChanges = new List<IConfRepChange>();

            ADObject adObject = new ADObject()
            {
                m_guid = changeElem.strObjectGuid,
                m_strObjectType = changeElem.strObjectType,
                m_arrProps = new Hashtable()
            };

            foreach (ADChangeDetails detail in changeElem.arrDetails)
            {
                if (detail.bValuesUnknown)
                {
                    continue;
                }

                // Incremental DN properties take their full current value from storage; if none is
                // found, the property is left out of the table.
                if (detail.IncrementalValue)
                {
                    if (detail.ADSyntax == ActiveDirectorySyntax.DN)
                    {
                        if (rw == null)
                        {
                            rw = _holder.Storage.GetObjectProperties(new Guid(changeElem.strObjectGuid));
                        }

                        string incrementalValue = rw?.FirstOrDefault()?.GetPropertyValue(detail.strPropName_Full);

                        if (incrementalValue != null)
                        {
                            adObject.m_arrProps[detail.strPropName_Full] = new ADProp(detail.strPropName_Full, incrementalValue);
                        }

                        continue;
                    }
                }

                // The Hashtable indexer overwrites, so a later detail with the same property name
                // replaces an earlier one.
                adObject.m_arrProps[detail.strPropName_Full] = new ADProp(detail.strPropName_Full, CharacterEscaper.UnescapeString(detail.strNewValOrigin));
            }

            // distinguishedName is added only when no detail supplied it and the name really
            // changed, compared case-insensitively.
            if (!adObject.m_arrProps.Contains(ADProp.DistinguishedName)
                && !string.Equals(changeElem.DistinguishedName, changeElem.PreviousDistinguishedName, StringComparison.OrdinalIgnoreCase))
            {
                adObject.m_arrProps[ADProp.DistinguishedName] = new ADProp(ADProp.DistinguishedName, changeElem.DistinguishedName);
            }

            // Keeps lockoutTime with CN and userAccountControl with Enabled: when one of a pair is
            // present, the other is filled from storage, so the creator always sees both or
            // neither.
            PreserveAccountLockState(adObject, new Guid(changeElem.strObjectGuid), ADProp.LockoutTime, ADProp.CN);
            PreserveAccountLockState(adObject, new Guid(changeElem.strObjectGuid), ADProp.UserAccountControl, ADProp.Enabled);

            foreach (IPropertyValue property in _additionalPropertiesCreator.CreateAdditionalProperties(adObject, changeElem))
            {
                // IsOmitted sits outside the try, so an exception it raises leaves this method.
                if (IsOmitted(changeElem, property))
                {
                    continue;
                }

                try
                {
                    var addChange = CreateChangeInstance(changeElem, property);
                    addedChanges.Add(addChange);
                }
                catch (Exception ex)
                {
                    Trace.TraceError("CH: add change "+ ex.Message+" "+ex.StackTrace);
                }
            }
            return addedChanges;
        }

        /// <summary>
        /// Properties of the record's own object, found by exact case-sensitive GUID string match,
        /// are checked against the record's type. Properties of other objects use their own
        /// ObjectType, or objectClass from storage; First throws when storage holds no entry.
        /// </summary>
        private bool IsOmitted(ADChangeElem changeElem, IPropertyValue propertyValue)
        {
            if (changeElem.strObjectGuid.Equals(propertyValue.ObjectGuid))
            {
                return _omitPropertiesContainer.Contains(changeElem.strObjectType, propertyValue.Name);
            }
            string propertyObjectType;
            if (string.IsNullOrEmpty(propertyValue.ObjectType))
            {
                propertyObjectType = TypeManager.GetObjectType(_holder.Storage
                    .GetObjectProperties(new Guid(propertyValue.ObjectGuid)).First()
                    .GetPropertyValue(ADProp.ObjectClass));
                return _omitPropertiesContainer.Contains(propertyObjectType, propertyValue.Name);
            }
            else
            {
                propertyObjectType = propertyValue.ObjectType;
                return _omitPropertiesContainer.Contains(propertyObjectType, propertyValue.Name);
            }
        }

        /// <summary>
        /// Truth table: changing present and partner missing loads the partner; changing missing
        /// and partner present loads the changing property; both present or both missing leaves the
        /// object as it is.
        /// </summary>
        private void PreserveAccountLockState(ADObject adObject, Guid objectGuid, string changingProperty, string propertyToPreserve)
        {
            bool containsChangingProperty = adObject.m_arrProps.Contains(changingProperty);
            bool containsOtherProperty = adObject.m_arrProps.Contains(propertyToPreserve);

            if (containsChangingProperty)
            {
                if (!containsOtherProperty)
                {
                    AddPropertyValueFromRealTimeStorage(adObject, objectGuid, propertyToPreserve);
                }
            }
            else if (containsOtherProperty)
            {
                AddPropertyValueFromRealTimeStorage(adObject, objectGuid, changingProperty);
            }
        }

        /// <summary>
        /// Does nothing when storage has no entry for the object or the entry lacks the property;
        /// values are unescaped before they are stored.
        /// </summary>
        private void AddPropertyValueFromRealTimeStorage(ADObject adObject, Guid objectGuid, string propertyName)
        {
            IEnumerable<IObjectPropertiesContext> objectProperties = _holder.Storage.GetObjectProperties(objectGuid);

            if (objectProperties.Any())
            {
                string propertyValue;
                if (objectProperties.First().TryGetPropertyValue(propertyName, out propertyValue))
                {
                    string unescapedValue = CharacterEscaper.UnescapeString(propertyValue);
                    adObject.m_arrProps[propertyName] = new ADProp(propertyName, unescapedValue);
                }
            }
        }

        /// <summary>
        /// The ref parameter caches the first storage entry, so several lookups for one object
        /// query storage once. First throws when storage has nothing.
        /// </summary>
        private string GetPropertyValueFromRealTimeStorage(string propertyName, string objectGuid, ref IObjectPropertiesContext objectProps)
        {
            if (objectProps == null)
            {
                objectProps = _holder.Storage.GetObjectProperties(new Guid(objectGuid)).First();
            }
            return objectProps.GetPropertyValue(propertyName);
        }

        /// <summary>
        /// Builds a row for a creator-supplied property with an empty old value. Properties of the
        /// record's own object take identity fields from the record. Properties of other objects
        /// fill type, name, path and SID from the property or, when empty, from storage.
        /// </summary>
        private IConfRepChange CreateChangeInstance(ADChangeElem changeElem, IPropertyValue property)
        {
            if (StringExtensions.EqualsCaseInsensitive(changeElem.strObjectGuid, property.ObjectGuid))
            {
                return new ConfRepChange(_sessionDate, SitDatabaseHelper.GetFullItemName(_domainName), (int)changeElem.ctChangeType,
                    changeElem.strObjectType, property.Name,
                    AttributeProcessorServices.GetNameOrSourceName(_processor, changeElem.strObjectType, property.Name), property.SingleValued, changeElem.strObjectGuid,
                    property.Value, string.Empty)
                {
                    ObjectGUID = changeElem.strObjectGuid,
                    ObjectName = changeElem.Name,
                    ObjectPath = string.IsNullOrEmpty(changeElem.strObjectPath_New) ? changeElem.strObjectPath : changeElem.strObjectPath_New,
                    ObjectSid = changeElem.ObjectSid
                };
            }

            IObjectPropertiesContext objectProps = null;
            // Storage is read only when a field is missing from the property, and at most once
            // thanks to objectProps.
            string objectType = !string.IsNullOrEmpty(property.ObjectType) ?
                property.ObjectType : TypeManager.GetObjectType(GetPropertyValueFromRealTimeStorage(ADProp.ObjectClass, property.ObjectGuid, ref objectProps));
            var newChange = new ConfRepChange(_sessionDate, SitDatabaseHelper.GetFullItemName(_domainName), (int)changeElem.ctChangeType,
                objectType, property.Name,
                AttributeProcessorServices.GetNameOrSourceName(_processor, changeElem.strObjectType, property.Name), property.SingleValued, property.ObjectGuid,
                property.Value, string.Empty)
            {
                ObjectGUID = property.ObjectGuid
            };
            newChange.ObjectName = string.IsNullOrEmpty(property.ObjectName) ?
                GetPropertyValueFromRealTimeStorage(ADProp.Name, property.ObjectGuid, ref objectProps) : property.ObjectName;
            // The path fallback is the raw distinguishedName from storage, not translated like the
            // record-based paths.
            newChange.ObjectPath = !string.IsNullOrEmpty(property.ObjectPath) ?
                property.ObjectPath : GetPropertyValueFromRealTimeStorage(ADProp.DistinguishedName, property.ObjectGuid, ref objectProps);
            newChange.ObjectSid = !string.IsNullOrEmpty(property.ObjectSid) ?
                property.ObjectSid : GetPropertyValueFromRealTimeStorage(ADProp.ObjectSid, property.ObjectGuid, ref objectProps);

            return newChange;
        }

        /// <summary>
        /// Member-list row; the two principal lists are passed to ConfRepChange in the order
        /// received.
        /// </summary>
        private IConfRepChange CreateChangeInstance(ADChangeElem changeElem, string propName, string parsedPropName, IEnumerable<Ellavan.ADA.ActiveDirectory.Services.SecurityPrincipal> oldMemberValues, IEnumerable<Ellavan.ADA.ActiveDirectory.Services.SecurityPrincipal> newMemberValues)
        {
            var parentChange = new ConfRepChange(_sessionDate, SitDatabaseHelper.GetFullItemName(_domainName), (int)changeElem.ctChangeType,
                changeElem.strObjectType, propName, parsedPropName, changeElem.strObjectGuid, oldMemberValues, newMemberValues)
            {
                ObjectGUID = changeElem.strObjectGuid,
                ObjectName = changeElem.Name,
                ObjectPath = string.IsNullOrEmpty(changeElem.strObjectPath_New) ? changeElem.strObjectPath : changeElem.strObjectPath_New,
                ObjectSid = changeElem.ObjectSid
            };
            return parentChange;
        }

        /// <summary>
        /// Order: rows from details via the add path, one ObjectGUID row with the current name,
        /// creator rows, then rows from htRWObjProps. A record with an empty property table stops
        /// after the creator rows.
        /// </summary>
        private IEnumerable<IConfRepChange> GetModifyChanges(ADChangeElem changeElem)
        {
            List<IConfRepChange> changeList = new List<IConfRepChange>();

            // Details go through GetAddChange, so a modified record also gets membership,
            // whenCreated and creator rows from that path.
            if (changeElem.arrDetails.Count > 0)
            {
                changeList.AddRange(GetAddChange(changeElem));
            }
            string dn = ConvertDnToCanonName(changeElem.DistinguishedName);
            var parentChange = new ConfRepChange(_sessionDate, SitDatabaseHelper.GetFullItemName(_domainName), (int)changeElem.ctChangeType,
            changeElem.strObjectType, ADProp.ObjectGUID, AttributeProcessorServices.GetNameOrSourceName(_processor, changeElem.strObjectType, ADProp.ObjectGUID),
            true, changeElem.strObjectGuid, _escaper.Unescape(dn), String.Empty)
            {
                ObjectGUID = changeElem.strObjectGuid,
                ObjectName = changeElem.Name,
                ObjectPath = string.IsNullOrEmpty(changeElem.strObjectPath_New) ? changeElem.strObjectPath : changeElem.strObjectPath_New,
                ObjectSid = changeElem.ObjectSid
            };
            changeList.Add(parentChange);
            // The object is seeded with distinguishedName and then overwritten by any entry of the
            // property table with the same name.
            ADObject adObject = new ADObject()
            {
                m_guid = changeElem.strObjectGuid,
                m_strObjectType = changeElem.strObjectType,
                m_arrProps = new Hashtable()
                {
                    [ADProp.DistinguishedName] = new ADProp(ADProp.DistinguishedName, changeElem.DistinguishedName)
                }
            };

            foreach (DictionaryEntry propEntry in changeElem.htRWObjProps)
            {
                ADProp prop = (ADProp)propEntry.Value;
                if (String.Equals(prop.m_name, ADProp.MemberOf, StringComparison.OrdinalIgnoreCase))
                {
                    // memberOf values are escaped before they reach the creator, the reverse of
                    // the unescaping done elsewhere.
                    prop = new ADProp(prop.m_name, CharacterEscaper.EscapeString(prop.m_value));
                }
                adObject.m_arrProps[prop.m_name] = prop;
            }

            foreach (IPropertyValue property in _additionalPropertiesCreator.CreateAdditionalProperties(adObject, changeElem))
            {
                // Here only the record's type is checked, not IsOmitted's per-object logic.
                if (!_omitPropertiesContainer.Contains(changeElem.strObjectType, property.Name))
                {
                    try
                    {
                        var propertyChange = CreateChangeInstance(changeElem, property);
                        changeList.Add(propertyChange);
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceWarning("CH: exception while adding additional property - " + changeElem.strObjectGuid + ": " + ex.ToString());
                    }
                }
            }

            if (changeElem.htRWObjProps.Count <= 0)
            {
                return changeList;
            }

            foreach (DictionaryEntry entry in changeElem.htRWObjProps)
            {
                try
                {
                    ADProp objProp = (ADProp)entry.Value;
                    string objClass = changeElem.strObjectType;

                    if (Ellavan.Common.Services.StringExtensions.EqualsOrdinalIgnoreCase(objProp.m_name, ADProp.PrimaryGroupId))
                    {
                        // A primaryGroupID property yields a group row with a hard-coded change
                        // type 3, not the record's type, and is emitted before and regardless of
                        // the omit check below.
                        SecurityIdentifier groupSid = new SecurityIdentifier(new SecurityIdentifier(changeElem.ObjectSid).AccountDomainSid + "-" + objProp.m_value);

                        IObjectPropertiesContext group = _holder
                            .SecurityIdentifierStorage.GetObjectProperties(groupSid)?
                            .FirstOrDefault();

                        if (group != null)
                        {
                            User user = this.GetUser(group, new Guid(changeElem.strObjectGuid), changeElem.strObjectType);
                            ConfRepChange groupChange = new ConfRepChange(_sessionDate, SitDatabaseHelper.GetFullItemName(_domainName), 3,
                            ObjectClass.GroupMember, ADProp.Member,
                            AttributeProcessorServices.GetNameOrSourceName(_processor, changeElem.strObjectType, ADProp.Member),
                            group.ObjectId.ToString("B"), new[] { user }, null)
                            {
                                ObjectGUID = group.ObjectId.ToString("B"),
                                ObjectName = group.GetPropertyValue(ADProp.Name), ObjectPath = _sourceNameTranslator.ConvertName(group.GetPropertyValue(ADProp.DistinguishedName)),
                                ObjectSid = groupSid.Value
                            };
                            changeList.Add(groupChange);
                        }
                    }

                    // A group-policy-container name property is always kept, even when the omit
                    // rules list it.
                    if (!_omitPropertiesContainer.Contains(objClass, objProp.m_name) || 
                        (objClass.Equals(ObjectClass.GroupPolicyContainer, StringComparison.OrdinalIgnoreCase) && objProp.m_name.Equals(ADProp.Name, StringComparison.OrdinalIgnoreCase)))
                    {
                        string name = string.Empty;
                        string auditObjectName = string.Empty;
                        // For member properties on group types the value sent to the processor
                        // stays empty; the members are handled separately below.
                        if (!objClass.Contains(ObjectClass.GroupMember) || !Ellavan.Common.Services.StringExtensions.EqualsOrdinalIgnoreCase(objProp.m_name, ADProp.Member))
                        {
                            auditObjectName = objProp.m_value;
                        }
                        name = objProp.m_name;
                        _processor.Process(objClass, ref name, ref auditObjectName);
                        // Member values become principals in the first slot. An empty value
                        // produces no row, and continue skips the generic row.
                        if (objClass.Contains(ObjectClass.GroupMember) && Ellavan.Common.Services.StringExtensions.EqualsOrdinalIgnoreCase(objProp.m_name, ADProp.Member))
                        {
                            if (!string.IsNullOrEmpty(objProp.m_value))
                            {
                                IEnumerable<Ellavan.ADA.ActiveDirectory.Services.SecurityPrincipal> memberValues = GetSecurityPrincipals(objProp.m_value);
                                var parentChanged = CreateChangeInstance(changeElem, objProp.m_name, name, memberValues, null);
                                changeList.Add(parentChanged);
                            }
                            continue;
                        }
                        else if (Ellavan.Common.Services.StringExtensions.EqualsOrdinalIgnoreCase(objProp.m_name, ADProp.whenChanged))
                        {
                            string id;
                            if (TryParseWhenCreatedToTimePoint(objProp.m_value, out id))
                            {
                                var changed = CreateChangeInstance(changeElem, objProp.m_name, name, string.Empty, id);
                                changeList.Add(changed);
                            }
                            continue;
                        }
                        else if (Ellavan.Common.Services.StringExtensions.EqualsOrdinalIgnoreCase(objProp.m_name, ADProp.whenCreated))
                        {
                            string creationTime = DateTimeUtils.ToActiveDirectoryDateTimeString(changeElem.when);
                            var created = CreateChangeInstance(changeElem, objProp.m_name, name, string.Empty, creationTime);
                            changeList.Add(created);
                            continue;
                        }

                        // Every other property: old value empty, new value as rewritten by the
                        // processor and then unescaped.
                        var parentChanged2 = CreateChangeInstance(changeElem, objProp.m_name, name, string.Empty, CharacterEscaper.UnescapeString(auditObjectName));
                        changeList.Add(parentChanged2);
                    }
                }
                catch (Exception e2)
                {
                    // A failure drops only this entry's rows; rows added earlier in the same
                    // iteration stay.
                    Trace.TraceWarning("CH: exception while processing modification change - " + changeElem.strObjectGuid + ": " + e2.ToString());
                }
            }

            return changeList;
        }

        /// <summary>
        /// Turns any parse exception into a trace and a false result, so callers only need to check
        /// the return value.
        /// </summary>
        private static bool TryParseWhenCreatedToTimePoint(string value, out string timePointString)
        {
            try
            {
                return TryParseWhenCreatedToTimePointInternal(value, out timePointString);
            }
            catch (Exception ex)
            {
                string message = "CH: Unable to parse the value for the \"whenChanged\" property as a DateTime value: " + ex;
                Trace.TraceWarning(message);
                timePointString = string.Empty;
                return false;
            }
        }

        /// <summary>
        /// Parses with the exact format from UntranslatableRes using current-culture rules, because
        /// the provider is null. Null or empty input returns false with an empty output.
        /// </summary>
        private static bool TryParseWhenCreatedToTimePointInternal(string value, out string timePointString)
        {
            if (string.IsNullOrEmpty(value))
            {
                timePointString = string.Empty;
                return false;
            }

            DateTime adWhenChanged;

            if (DateTime.TryParseExact(value, UntranslatableRes.DataFormatWhenCreated, null, System.Globalization.DateTimeStyles.AssumeUniversal, out adWhenChanged))
            {
                // AssumeUniversal without AdjustToUniversal yields a local-kind value, so
                // ToUniversalTime converts it back to UTC before formatting.
                DateTime timePoint = adWhenChanged.ToUniversalTime();
                timePointString = timePoint.ToString(ADSnapshot.AdSnapshotDataFormat);
                return true;
            }

            timePointString = string.Empty;
            return false;
        }

        /// <summary>
        /// Converts DELETE type change into ConfRepChange representation
        /// </summary>
        /// <param name="changeElem">ADChangeElem object</param>
        /// <returns>ConfRepChange object</returns>
        private IConfRepChange GetDeleteChange(ADChangeElem changeElem)
        {
            // The value is strObjectPath, the path recorded for the object, under the
            // distinguishedName property, with an empty old value.
            IConfRepChange parentChange = new ConfRepChange(_sessionDate, SitDatabaseHelper.GetFullItemName(_domainName), (int)changeElem.ctChangeType,
            changeElem.strObjectType, ADProp.DistinguishedName, AttributeProcessorServices.GetNameOrSourceName(_processor, changeElem.strObjectType, ADProp.DistinguishedName),
            true, changeElem.strObjectGuid, changeElem.strObjectPath, string.Empty)
            {
                ObjectGUID = changeElem.strObjectGuid,
                ObjectName = changeElem.Name,
                ObjectPath = string.IsNullOrEmpty(changeElem.strObjectPath_New) ? changeElem.strObjectPath : changeElem.strObjectPath_New,
                ObjectSid = changeElem.ObjectSid
            };
            return parentChange;
        }

        /// <summary>
        /// Falls back to returning the input unchanged when translation throws, so one bad name
        /// does not abort the row.
        /// </summary>
        private string ConvertDnToCanonName(string dn)
        {
            string escapedDn = dn;
            try
            {
                escapedDn = _nameTranslator.ConvertName(dn);
            }
            catch (Exception ex)
            {
                Trace.TraceWarning("CH: Could not convert dn '{0}' to canonical name {1}", dn, ex);
            }
            return escapedDn;
        }

        /// <summary>
        /// Generates single change instance
        /// </summary>
        /// <param name="changeElem">Change element with change information</param>
        /// <param name="propName">Name of changed property</param>
        /// <param name="parsedPropName">Name of changed property as it should appear in reports</param>
        /// <param name="oldVals">Old value of property</param>
        /// <param name="newVal">New value of property</param>
        /// <returns>Corresponding ConfRepChange instance</returns>
        private IConfRepChange CreateChangeInstance(ADChangeElem changeElem, string propName, string parsedPropName, string oldVals, string newVal)
        {
            // An unknown property makes FindProperty return null and is treated as single-valued.
            // ConfRepChange receives the new value before the old one, the reverse of this
            // method's parameter order.
            var propertyDefinition = _schema.FindProperty(propName);
            IConfRepChange parentChange = new ConfRepChange(_sessionDate, SitDatabaseHelper.GetFullItemName(_domainName), (int)changeElem.ctChangeType,
            changeElem.strObjectType, propName, parsedPropName, propertyDefinition?.IsSingleValued ?? true, changeElem.strObjectGuid, newVal, oldVals)
            {
                ObjectGUID = changeElem.strObjectGuid,
                ObjectName = changeElem.Name,
                ObjectPath = string.IsNullOrEmpty(changeElem.strObjectPath_New) ? changeElem.strObjectPath : changeElem.strObjectPath_New,
                ObjectSid = changeElem.ObjectSid
            };
            return parentChange;
        }
    }
}
