/*
 * Derives extra reporting property values for Active Directory objects of type user or
 * organizational unit from their raw attribute bag. CreateAdditionalProperties picks a path by
 * object type. The user path walks the attributes once, emitting some values at once and keeping a
 * few raw values, then builds password-expiring, locked-out and combined security-descriptor
 * values from them. Manager-related values are resolved through the injected object-property
 * storages. Exceptions are caught per attribute, per derived value and for the whole call, so one
 * bad attribute costs only its own values.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Ellavan.ADA.Common.ActiveDirectoryServices;
using Ellavan.ADA.Common.DBReporting.AdditionalProperties;
using Ellavan.ADA.Common.Security;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.ADA.Common.Utils;
using Ellavan.Common.ActiveDirectory;
using Ellavan.Common.Services;

namespace Ellavan.ADA.Common.DBReporting
{
    /// <summary>
    /// Fields are set only in the constructor and never changed afterwards; each call builds its
    /// own result list.
    /// </summary>
    public class SitAdditionalPropertiesCreator : IAdditionalPropertiesCreator
    {
        /// <summary>
        /// Queried by the changed object's GUID in CreateAdminCountMembershipCnProperties, and also
        /// handed to the distinguished-name creator.
        /// </summary>
        private readonly IObjectPropertiesReadOnlyStorage<Guid> guidStorage;

        /// <summary>
        /// Keyed by string; looked up with the raw manager attribute value.
        /// </summary>
        private readonly IObjectPropertiesReadOnlyStorage<string> distinguishedNameStorage;

        /// <summary>
        /// Queried with the changed object's GUID; the ObjectId of each returned context becomes
        /// the owner of an emitted managerguid or managerdn value, so values land on related
        /// objects rather than on the object being processed.
        /// </summary>
        private readonly IObjectPropertiesReadOnlyStorage<Guid> managerUsersStorage;

        /// <summary>
        /// Optional; when null, ReplaceSymbols passes values through unchanged.
        /// </summary>
        private readonly Func<string, string> processValue;

        private readonly IPwdExpiringPropertyCreator pwdExpiringPropertyCreator;

        private readonly ILockedOutPropertyCreator lockedOutCreator;

        /// <summary>
        /// Optional; when set, SID strings in the SDDL are rewritten before the
        /// cannot-change-password check.
        /// </summary>
        private readonly ISddlParser defaultNcSddlParser;

        private readonly DistinguishedNamePropertyCreator distinguishedNamePropertyCreator;

        /// <summary>
        /// organizationalUnitChildrenStorage is not stored; it is only passed to
        /// DistinguishedNamePropertyCreator. lockedOutCreator may be null, and then no locked-out
        /// value is produced.
        /// </summary>
        public SitAdditionalPropertiesCreator(IObjectPropertiesReadOnlyStorage<Guid> guidStorage,
            IObjectPropertiesReadOnlyStorage<string> distinguishedNameStorage,
            IObjectPropertiesReadOnlyStorage<Guid> managerUsersStorage,
            IObjectPropertiesReadOnlyStorage<Guid> organizationalUnitChildrenStorage,
            IPwdExpiringPropertyCreator pwdExpiringPropertyCreator,
            ILockedOutPropertyCreator lockedOutCreator,
            ISddlParser defaultNcSddlParser = null,
            Func<string, string> processValue = null)
        {
            this.guidStorage = guidStorage;
            this.distinguishedNameStorage = distinguishedNameStorage;
            this.managerUsersStorage = managerUsersStorage;
            this.pwdExpiringPropertyCreator = pwdExpiringPropertyCreator;
            this.lockedOutCreator = lockedOutCreator;
            this.defaultNcSddlParser = defaultNcSddlParser;
            this.processValue = processValue;
            // The distinguished-name creator shares guidStorage and distinguishedNameStorage with
            // this instance.
            this.distinguishedNamePropertyCreator = new DistinguishedNamePropertyCreator(organizationalUnitChildrenStorage, guidStorage, distinguishedNameStorage);
        }

        /// <summary>
        /// Any exception escaping the type dispatch is traced with the object path and turned into
        /// an empty list, so callers get a sequence rather than an exception. When adChangeElem is
        /// null, the admin-count and membership values are skipped.
        /// </summary>
        public IEnumerable<IPropertyValue> CreateAdditionalProperties(ADObject adObject, ADChangeElem adChangeElem = null)
        {
            try
            {
                return this.DoCreateAdditionalProperties(adObject, adChangeElem);
            }
            catch (Exception ex)
            {
                Trace.TraceError("Failed to create additional properties for object: {0}, Error: {1}", adObject.m_strObjectPath, ex.ToString());
                return new List<IPropertyValue>();
            }
        }

        /// <summary>
        /// Null or empty input is returned as is without calling processValue; otherwise
        /// processValue's result is returned, or the input when no transform was given.
        /// </summary>
        private string ReplaceSymbols(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            if (this.processValue != null)
            {
                return this.processValue(value);
            }
            return value;
        }

        /// <summary>
        /// The comparison is ordinal and case-insensitive, so "User" and "USER" both match the same
        /// constant.
        /// </summary>
        private bool ObjectTypeEquals(ADObject adObject, string typeName)
        {
            return string.Equals(adObject.m_strObjectType, typeName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Only users and organizational units produce values; every other type gets an empty
        /// array.
        /// </summary>
        private IEnumerable<IPropertyValue> DoCreateAdditionalProperties(ADObject adObject, ADChangeElem adChangeElem)
        {
            if (this.ObjectTypeEquals(adObject, Constants.AdObjectType.User))
            {
                return this.CreateUserProperties(adObject, adChangeElem);
            }
            if (this.ObjectTypeEquals(adObject, Constants.AdObjectType.OrganizationalUnit))
            {
                return this.CreateOrganizationalUnitProperties(adObject, adChangeElem);
            }
            return new IPropertyValue[0];
        }

        /// <summary>
        /// Makes one pass over m_arrProps, whose entries are cast to ADProp. Each attribute name is
        /// compared case-insensitively down an if/else chain, and the first match wins: if two
        /// constants compared equal, only the earlier branch would handle that attribute. Result
        /// order follows the dictionary's enumeration order.
        /// </summary>
        private IEnumerable<IPropertyValue> CreateUserProperties(ADObject adObject, ADChangeElem adChangeElem)
        {
            List<IPropertyValue> result = new List<IPropertyValue>();
            // Receives the pwdLastSet value and is later passed as the first argument to
            // CreatePwdExpiring; null means the attribute was absent.
            string arrLastLogonTimestamp = null;
            string arrLastLogon = null;
            string arrLockoutTime = null;
            string arrNTSecurityDescriptor = null;
            string arrNTSecurityDescriptorSddl = null;
            // Declared outside the loop so the catch block can pass the current attribute to
            // LogException.
            ADProp prop = null;
            foreach (System.Collections.DictionaryEntry entry in adObject.m_arrProps)
            {
                // A failure on one attribute is traced and the loop moves on to the next entry.
                try
                {
                    prop = (ADProp)entry.Value;
                    if (string.Equals(prop.m_name, Constants.UserAttributes.pwdLastSet, StringComparison.OrdinalIgnoreCase))
                    {
                        arrLastLogonTimestamp = prop.m_value;
                    }
                    else if (string.Equals(prop.m_name, Constants.UserAttributes.lockoutTime, StringComparison.OrdinalIgnoreCase))
                    {
                        arrLockoutTime = prop.m_value;
                    }
                    else if (string.Equals(prop.m_name, Constants.UserAttributes.lastLogon, StringComparison.OrdinalIgnoreCase))
                    {
                        arrLastLogon = prop.m_value;
                    }
                    else if (string.Equals(prop.m_name, Constants.UserAttributes.ntSecurityDescriptor, StringComparison.OrdinalIgnoreCase))
                    {
                        // Kept, after ReplaceSymbols, only for the combined security-descriptor
                        // value built after the loop.
                        arrNTSecurityDescriptor = this.ReplaceSymbols(prop.m_value);
                    }
                    else if (string.Equals(prop.m_name, Constants.UserAttributes.ntSecurityDescriptorSddl, StringComparison.OrdinalIgnoreCase))
                    {
                        // The SDDL is both saved for the combined value and used at once for the
                        // PasswordCannotChanged value.
                        arrNTSecurityDescriptorSddl = this.ReplaceSymbols(prop.m_value);
                        result.AddRange(this.CreatePasswordCannotChangedProperty(adObject, arrNTSecurityDescriptorSddl));
                    }
                    else if (string.Equals(prop.m_name, Constants.OrganizationalUnitAttributes.DistinguishedName, StringComparison.OrdinalIgnoreCase))
                    {
                        // The value goes through ReplaceSymbols before the distinguished-name
                        // creator sees it.
                        result.AddRange(this.distinguishedNamePropertyCreator.CreateUserDistinguishedName(adObject.m_guid, this.ReplaceSymbols(prop.m_value)));
                    }
                    else if (string.Equals(prop.m_name, Constants.UserAttributes.manager, StringComparison.OrdinalIgnoreCase))
                    {
                        // Passed raw, without ReplaceSymbols, because it is used as a lookup key
                        // into distinguishedNameStorage.
                        result.AddRange(this.CreateManagerDistinguishedNameProperty(adObject, prop.m_value));
                    }
                    else if (string.Equals(prop.m_name, Constants.UserAttributes.userAccountControl, StringComparison.OrdinalIgnoreCase))
                    {
                        // Cannot-change-password is derived from the security descriptor SDDL above.
                    }
                    else if (string.Equals(prop.m_name, Constants.UserAttributes.guid, StringComparison.OrdinalIgnoreCase))
                    {
                        // AddRange enumerates the iterator immediately, so its exceptions, such as
                        // a malformed strObjectGuid, are caught by this attribute's try block.
                        result.AddRange(this.CreateAdminCountMembershipProperties(prop, adChangeElem));
                    }
                    else if (string.Equals(prop.m_name, Constants.UserAttributes.distinguishedName, StringComparison.OrdinalIgnoreCase))
                    {
                        result.AddRange(this.CreateAdminCountMembershipDnProperties(prop, adChangeElem));
                    }
                    else if (string.Equals(prop.m_name, Constants.UserAttributes.AdmCntMembershipCn, StringComparison.OrdinalIgnoreCase))
                    {
                        result.AddRange(this.CreateAdminCountMembershipCnProperties(prop, adChangeElem));
                    }
                }
                catch (Exception ex)
                {
                    this.LogException(adObject, prop, ex);
                }
            }

            // Runs after the loop so that every captured value is known, whatever order the
            // attributes came in. A null result from the creator adds nothing.
            try
            {
                IPropertyValue pwdExpiringPropertyValue = this.pwdExpiringPropertyCreator.CreatePwdExpiring(adObject.m_guid, arrLastLogonTimestamp, arrLastLogon);
                if (pwdExpiringPropertyValue != null)
                {
                    result.Add(pwdExpiringPropertyValue);
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("Can't create pwdexpiring attribute for object: {0}, Error: {1}", adObject.m_strObjectPath, ex.ToString());
            }

            try
            {
                // A value is produced only when a creator exists and lockoutTime is non-empty and
                // parses as a long. For example, "abc" yields nothing, while "0" parses and is
                // passed on to the creator.
                if (this.lockedOutCreator != null && !string.IsNullOrEmpty(arrLockoutTime))
                {
                    if (long.TryParse(arrLockoutTime, out long arrLockoutTimeInFiletime))
                    {
                        IPropertyValue accountLockedOutPropertyValue = this.lockedOutCreator.CreateAccountLockedOut(adObject.m_guid, arrLockoutTimeInFiletime);
                        if (accountLockedOutPropertyValue != null)
                        {
                            result.Add(accountLockedOutPropertyValue);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("Can't create accountlockedout attribute for object: {0}, Error: {1}", adObject.m_strObjectPath, ex.ToString());
            }

            try
            {
                // Combines the two captured descriptor strings; see TryConcatSidsFromArray for the
                // cases.
                result.AddRange(CreateNTSecurityDescriptionProperties(adObject, arrNTSecurityDescriptor, arrNTSecurityDescriptorSddl));
            }
            catch (Exception ex)
            {
                Trace.TraceError("Can't create computed ntsecuritydescriptor attributes for user object: {0}, Error: {1}", adObject.m_strObjectPath, ex.ToString());
            }
            
            return result;
        }

        /// <summary>
        /// Only the distinguished-name attribute produces values for an organizational unit; all
        /// other attributes are ignored.
        /// </summary>
        private IEnumerable<IPropertyValue> CreateOrganizationalUnitProperties(ADObject adObject, ADChangeElem adChangeElem)
        {
            List<IPropertyValue> result = new List<IPropertyValue>();
            ADProp prop = null;
            foreach (System.Collections.DictionaryEntry entry in adObject.m_arrProps)
            {
                // Reset on each pass so that a failed cast is logged with the generic message
                // rather than the previous attribute's name.
                prop = null;
                try
                {
                    prop = (ADProp)entry.Value;
                    if (prop.m_name.EqualsOrdinalIgnoreCase(Constants.OrganizationalUnitAttributes.DistinguishedName))
                    {
                        result.AddRange(this.distinguishedNamePropertyCreator.CreateOrganizationalUnitDistinguishedName(adChangeElem, prop));
                    }
                }
                catch (Exception ex)
                {
                    this.LogException(adObject, prop, ex);
                }
            }

            return result;
        }

        /// <summary>
        /// Names the attribute in the trace when it is known, and otherwise logs only the object
        /// path.
        /// </summary>
        private void LogException(ADObject adObject, ADProp adProp, Exception ex)
        {
            if (adProp != null && !string.IsNullOrEmpty(adProp.m_name))
            {
                string propName = adProp.m_name;
                Trace.TraceError("Can't process additional property: {0}, for object: {1}, Error: {2}", propName, adObject.m_strObjectPath, ex);
            }
            else
            {
                Trace.TraceError("Can't process create additional properties for object: {0}, Error {1}", adObject.m_strObjectPath, ex);
            }
        }

        /// <summary>
        /// The parameter named sid receives the ntSecurityDescriptor value. A single
        /// NTSecurityDescriptorWrite value is emitted whenever TryConcatSidsFromArray succeeds.
        /// </summary>
        private static IEnumerable<IPropertyValue> CreateNTSecurityDescriptionProperties(ADObject adObject, string sid, string sddl)
        {
            List<IPropertyValue> result = new List<IPropertyValue>();
            if (TryConcatSidsFromArray(sid, sddl, out string value))
            {
                result.Add(new PropertyValue(adObject.m_guid)
                {
                    Name = Constants.UserSecurityFieldName.NTSecurityDescriptorWrite,
                    Value = value,
                    SingleValued = true
                });
            }

            return result;
        }

        /// <summary>
        /// If both inputs are null, it returns false and nothing is emitted. If both are null or
        /// empty (for example null and ""), it returns true with an empty string. If one is empty,
        /// the other is returned alone; if both are set, the result is sid + Delimiter + sddl, so
        /// "A" and "B" become "A", the delimiter and "B".
        /// </summary>
        private static bool TryConcatSidsFromArray(string sid, string sddl, out string result)
        {
            if (sid == null && sddl == null)
            {
                result = null;
                return false;
            }

            if (string.IsNullOrEmpty(sid) && string.IsNullOrEmpty(sddl))
            {
                result = string.Empty;
                return true;
            }

            if (string.IsNullOrEmpty(sid))
            {
                result = sddl;
            }
            else if (string.IsNullOrEmpty(sddl))
            {
                result = sid;
            }
            else
            {
                result = sid + Constants.Delimiter + sddl;
            }

            return true;
        }

        /// <summary>
        /// Always yields exactly one value, either the True or the False constant, computed from
        /// the SDDL after the optional SID rewriting.
        /// </summary>
        private IEnumerable<IPropertyValue> CreatePasswordCannotChangedProperty(ADObject adObject, string value)
        {
            string sddl;
            if (this.defaultNcSddlParser != null)
            {
                sddl = this.defaultNcSddlParser.ReplaceSidStrings(value);
            }
            else
            {
                sddl = value;
            }

            bool isPasswordCannotChanged = SecurityDescriptorChangePwdHelper.UserCannotChangePassword(sddl);
            List<PropertyValue> result = new List<PropertyValue>();
            result.Add(new PropertyValue(adObject.m_guid)
            {
                Name = Constants.UserAttributes.PasswordCannotChanged,
                Value = isPasswordCannotChanged ? Constants.BoolProperty.True : Constants.BoolProperty.False,
                SingleValued = true
            });

            return result;
        }

        /// <summary>
        /// Builds a PropertyValue for the processed object's GUID with the given name and value and
        /// true as the last argument; here it is used only for managerdn and managerguid.
        /// </summary>
        private static IPropertyValue CreateBoolIPropertyValue(ADObject adObject, string name, string value)
        {
            return new PropertyValue(adObject.m_guid, name, value, true);
        }

        /// <summary>
        /// Lazy iterator that produces nothing without adChangeElem. The managerguid value is the
        /// guid attribute's value, or, when that is empty, whatever TryGetManagerDistinguishedName
        /// makes of the change element's distinguished name. One value is produced per object that
        /// managerUsersStorage returns for the changed object's GUID.
        /// </summary>
        private IEnumerable<IPropertyValue> CreateAdminCountMembershipProperties(ADProp prop, ADChangeElem adChangeElem)
        {
            if (adChangeElem == null)
            {
                yield break;
            }

            string distinguishedName = adChangeElem.DistinguishedName;
            string managerGuid = prop.m_value;
            // If parsing fails, managerGuid keeps its empty value and is still emitted.
            if (string.IsNullOrEmpty(managerGuid)
                && this.TryGetManagerDistinguishedName(distinguishedName, out string resultGuid))
            {
                managerGuid = resultGuid;
            }

            foreach (IObjectPropertiesContext context in this.managerUsersStorage.GetObjectProperties(new Guid(adChangeElem.strObjectGuid)))
            {
                PropertyValue managerGuidPropertyValue = new PropertyValue(context.ObjectId.ToString());
                managerGuidPropertyValue.Name = Constants.UserAttributes.managerguid;
                managerGuidPropertyValue.Value = managerGuid;
                managerGuidPropertyValue.SingleValued = true;
                yield return managerGuidPropertyValue;
            }
        }

        /// <summary>
        /// Same fan-out as CreateAdminCountMembershipProperties, but it writes the raw
        /// distinguished name as managerdn on each related object.
        /// </summary>
        private IEnumerable<IPropertyValue> CreateAdminCountMembershipDnProperties(ADProp prop, ADChangeElem adChangeElem)
        {
            if (adChangeElem == null)
            {
                yield break;
            }

            foreach (IObjectPropertiesContext context in this.managerUsersStorage.GetObjectProperties(new Guid(adChangeElem.strObjectGuid)))
            {
                PropertyValue managerDnPropertyValue = new PropertyValue(context.ObjectId.ToString());
                managerDnPropertyValue.Name = Constants.UserAttributes.managerdn;
                managerDnPropertyValue.Value = prop.m_value;
                managerDnPropertyValue.SingleValued = true;
                yield return managerDnPropertyValue;
            }
        }

        /// <summary>
        /// Proceeds only when guidStorage knows the changed object and its stored guid property is
        /// empty. The attribute value then becomes managerguid on each object related to the stored
        /// ObjectId.
        /// </summary>
        private IEnumerable<IPropertyValue> CreateAdminCountMembershipCnProperties(ADProp prop, ADChangeElem adChangeElem)
        {
            if (adChangeElem == null)
            {
                yield break;
            }

            IObjectPropertiesContext objectProperties = this.guidStorage.GetObjectProperties(new Guid(adChangeElem.strObjectGuid)).FirstOrDefault();
            if (objectProperties == null || !string.IsNullOrEmpty(objectProperties.GetPropertyValue(Constants.UserAttributes.guid)))
            {
                yield break;
            }

            foreach (IObjectPropertiesContext context in this.managerUsersStorage.GetObjectProperties(objectProperties.ObjectId))
            {
                PropertyValue managerGuidPropertyValue = new PropertyValue(context.ObjectId.ToString());
                managerGuidPropertyValue.Name = Constants.UserAttributes.managerguid;
                managerGuidPropertyValue.Value = prop.m_value;
                managerGuidPropertyValue.SingleValued = true;
                yield return managerGuidPropertyValue;
            }
        }

        /// <summary>
        /// A null manager value yields nothing, and an empty one yields empty managerdn and
        /// managerguid to clear them. Otherwise the manager is looked up by value. If found,
        /// managerdn is its unescaped stored distinguished name, or empty. managerguid is taken, in
        /// order of preference, from the stored guid if non-empty, then the parsed distinguished
        /// name of the manager value, then the raw manager value.
        /// </summary>
        private IEnumerable<IPropertyValue> CreateManagerDistinguishedNameProperty(ADObject adObject, string managerGuid)
        {
            List<IPropertyValue> result = new List<IPropertyValue>();
            if (managerGuid == null)
            {
                return result;
            }

            if (managerGuid == string.Empty)
            {
                result.Add(CreateBoolIPropertyValue(adObject, Constants.UserAttributes.managerdn, string.Empty));
                result.Add(CreateBoolIPropertyValue(adObject, Constants.UserAttributes.managerguid, string.Empty));
                return result;
            }

            IEnumerable<IObjectPropertiesContext> objects = this.distinguishedNameStorage.GetObjectProperties(managerGuid);
            string managerDisginguishedName = null;
            if (objects != null && objects.Any())
            {
                IObjectPropertiesContext managerUserProperties = objects.First();
                string escapedManagerDistinguishedName;
                if (managerUserProperties.TryGetPropertyValue(Constants.UserAttributes.distinguishedName, out string distinguishedName))
                {
                    escapedManagerDistinguishedName = CharacterEscaper.UnescapeString(distinguishedName);
                }
                else
                {
                    escapedManagerDistinguishedName = string.Empty;
                }

                result.Add(CreateBoolIPropertyValue(adObject, Constants.UserAttributes.managerdn, escapedManagerDistinguishedName));

                // The empty branch is intentional: only the out-parameter side effects matter.
                // Because && binds tighter than ||, the stored guid is kept when non-empty;
                // otherwise the parse attempt overwrites it, and if that also fails the else
                // branch uses the raw value.
                if (managerUserProperties.TryGetPropertyValue(Constants.UserAttributes.guid, out managerDisginguishedName) && !string.IsNullOrEmpty(managerDisginguishedName)
                    || this.TryGetManagerDistinguishedName(managerGuid, out managerDisginguishedName))
                {
                }
                else
                {
                    managerDisginguishedName = managerGuid;
                }
            }
            else
            {
                // When the manager is not found, no managerdn value is added, and only managerguid
                // is produced from the parsed or raw value.
                Trace.TraceWarning("Manager objects does not exists with guid: {0}", managerGuid);
                if (!this.TryGetManagerDistinguishedName(managerGuid, out managerDisginguishedName))
                {
                    managerDisginguishedName = managerGuid;
                }
            }

            // The emptiness check happens before unescaping, so a value that unescapes to empty
            // would still be added.
            if (!string.IsNullOrEmpty(managerDisginguishedName))
            {
                string escapedGuid = CharacterEscaper.UnescapeString(managerDisginguishedName);
                result.Add(CreateBoolIPropertyValue(adObject, Constants.UserAttributes.managerguid, escapedGuid));
            }

            return result;
        }

        /// <summary>
        /// Returns the Value of a DistinguishedName built from the input. Any exception, including
        /// one raised for null, is traced as a warning and gives false with an empty string, so
        /// callers fall back to the raw value.
        /// </summary>
        private bool TryGetManagerDistinguishedName(string managerGuid, out string managerDisginguishedName)
        {
            try
            {
                DistinguishedName managerDn = new DistinguishedName(managerGuid);
                managerDisginguishedName = managerDn.Value;
                return true;
            }
            catch (Exception ex)
            {
                Trace.TraceWarning("Can't convert manager guid: {0}, to distinguishedname, reason: {1}", managerGuid != null ? managerGuid : string.Empty, ex.ToString());
                managerDisginguishedName = string.Empty;
                return false;
            }
        }
    }
}
