/*
 * Turns objects of a DomainSnapshot, looked up by GUID, into alert dump strings. Groups become a
 * reduced record that lists their members as GUID and SID pairs, and members become a reduced
 * record whose content depends on class and whether the SID is well-known. Each record built
 * through ConvertToString is passed to Hash.ComputeHash before it is returned. The first group
 * conversion that finds its object also prepends a domain info header built from
 * Snapshot.DomainInfo and caches it in MemberExtended. The storage holder created in the
 * constructor serves every lookup until Dispose releases it.
 */
namespace Ellavan.ADA.AicIntegration
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Security.Principal;
    using Ellavan.ADA.ActiveDirectory.Services;
    using Ellavan.Common.StateInTimeUpload;
    using System.Text;
    using Ellavan.Common.Services;
    using Ellavan.ADA.Common.Snapshot;
    using Ellavan.ADA.Common.MembershipTracking;
    using Ellavan.ADA.Common;

    internal class AicSnaphotMemberConvertor : IAicSnaphotMemberConvertor, IDisposable
    {
        private readonly DomainSnapshot snapshot;
        private readonly PrimaryGroupProvider primaryGroupProvider;

        /// <summary>
        /// Cached domain info header; it stays null until a ConvertGroupTo call finds its object.
        /// </summary>
        private string memberExtended;

        private IAicMemberHashAlgorithm hash;

        private readonly SnapshotStorageHolder storageHolder;

        public AicSnaphotMemberConvertor(DomainSnapshot snapshot, IAicMemberHashAlgorithm hash)
        {
            this.snapshot = snapshot;
            // The holder is created once and owned by this instance; its storages feed both the
            // primary group provider and every GUID lookup, and Dispose releases it.
            this.storageHolder = this.Snapshot.CreateHolder();
            this.primaryGroupProvider = new AicPrimaryGroupProvider(StorageHolder.SecurityIdentifierStorage, StorageHolder.PrimaryGroupUsersStorage);

            this.Hash = hash;
        }
        private DomainSnapshot Snapshot
        {
            get
            {
                return snapshot;
            }
        }
        private PrimaryGroupProvider PrimaryGroupProvider
        {
            get
            {
                return this.primaryGroupProvider;
            }
        }
        private string MemberExtended
        {
            get
            {
                return this.memberExtended;
            }

            set
            {
                this.memberExtended = value;
            }
        }
        private IAicMemberHashAlgorithm Hash
        {
            get
            {
                return this.hash;
            }

            set
            {
                this.hash = value;
            }
        }
        private SnapshotStorageHolder StorageHolder
        {
            get
            {
                return this.storageHolder;
            }
        }

        public void Dispose()
        {
            this.StorageHolder.Dispose();
        }

        public string ConvertGroupTo(Guid objectGuid, out IEnumerable<SecurityPrincipal> groupMembers)
        {
            // Callers receive null rather than an empty sequence when the object is not found.
            groupMembers = null;

            // Only the first property set stored for the GUID is used, and a null result from
            // GetObjectProperties also becomes null through ?. and takes the skip path.
            var objectProperties = this.StorageHolder.ObjectGuidStorage.GetObjectProperties(objectGuid)?.FirstOrDefault();
            if (objectProperties == null)
            {
                TraceHelper.TraceVerbose(string.Format("Object with GUID {0} was not read from data storage. Skipped.", objectGuid));
                return string.Empty;                
            }            

            var group = MembershipProvider.Create(objectProperties);

            // This call runs before group.Members is read and converted below.
            this.PrimaryGroupProvider.SetPrimaryGroupPrincipals(group);

            groupMembers = group.Members;

            var groupParameters = this.UpdateObjectPropertiesWithMembers(objectProperties, groupMembers);
            var result = this.ConvertToString(groupParameters);

            // Once MemberExtended is non-empty, later groups return only their own record. The
            // header itself is never passed to the hash and is joined to the first record by a
            // line break.
            if (string.IsNullOrEmpty(this.MemberExtended))
            {
                this.CreateDomainInfoMemberExtended();

                var append = new StringBuilder();

                append.AppendLine(this.MemberExtended);
                append.Append(result);

                result = append.ToString();
            }            

            return result;
        }

        /// <summary>
        /// Returns an empty string, without hashing, in these cases: the GUID is not found; a
        /// foreign security principal has an account domain SID; a user-type object is flagged
        /// iswellknown; or a user-type object's RID from relativeId is in the primary group users
        /// storage. When relativeId is null, the RID check is skipped.
        /// </summary>
        public string ConvertMemberTo(Guid objectGuid, SecurityIdentifier relativeId = null)
        {
            var objectProperties = this.StorageHolder.ObjectGuidStorage.GetObjectProperties(objectGuid)?.FirstOrDefault();
            if (objectProperties == null)
            {
                TraceHelper.TraceVerbose(string.Format("Object with GUID {0} was not read from data storage. Skipped.", objectGuid));
                return string.Empty;
            }

            var objectClass = ReadObjectClass(objectProperties);
            if (objectClass.EqualsOrdinalIgnoreCase(Constants.Foreignsecurityprincipal))
            {
                if (this.DoesForeignPrincipalHaveDomainSid(objectProperties))
                {
                    return string.Empty;
                }
            }
            if (objectClass.IsOfType(Constants.User))
            {
                if (!string.IsNullOrEmpty(objectProperties.GetPropertyValue(Constants.Iswellknown)))
                {
                    return string.Empty;
                }
                // The RID parsed as Int64 is cast to int for the storage lookup.
                if(relativeId != null && this.StorageHolder.PrimaryGroupUsersStorage.Contains((int)GetAicObjectIdFromSid(relativeId)))
                {
                    return string.Empty;
                }                                
            }

            var convertedParameters = this.UpdateMemberObjectProperties(objectProperties);

            return this.ConvertToString(convertedParameters);
        }
        /// <summary>
        /// Takes the text after the last hyphen of the SID string and parses it; for
        /// S-1-5-21-10-20-30-512 the result is 512.
        /// </summary>
        private static Int64 GetAicObjectIdFromSid(SecurityIdentifier sid)
        {
            return Convert.ToInt64(sid.Value.Split('-').Last());
        }
        private bool DoesForeignPrincipalHaveDomainSid(IObjectPropertiesContext context)
        {
            var convertedSid = AicSnaphotMemberReader.ConvertByteSidTo(context.GetPropertyValue(Constants.Objectsid));
            // AccountDomainSid is null for SIDs that are not Windows account SIDs, such as
            // S-1-5-11, so only those foreign principals are converted.
            return convertedSid.AccountDomainSid != null;
        }

        private string ConvertToString(IObjectPropertiesContext context)
        {
            // The callback adds a tab and the object's distinguishedname to the builder used by
            // ConvertToAlertDumpString.
            var convertedParameters = AlertDumpStringConvertor.ConvertToAlertDumpString(context, false, StringBuilder => this.FillStringBuilder(StringBuilder, context.GetPropertyValue(Constants.Distinguishedname)));

            this.Hash.ComputeHash(convertedParameters);

            return convertedParameters;
        }
        private void FillStringBuilder(StringBuilder stringBuilder, string value)
        {
            stringBuilder.Append(Constants.Tab + value);
        }

        private ObjectPropertiesContext UpdateObjectPropertiesWithMembers(IObjectPropertiesContext sourceContext, IEnumerable<SecurityPrincipal> members)
        {
            // A fresh context with the same ObjectId receives only the chosen properties, and
            // every other source property is dropped.
            var destinationContext = new ObjectPropertiesContext(sourceContext.ObjectId);

            string isWellKnown, samAccountType;

            var objectGuid = sourceContext.GetPropertyValue(Constants.Objectguid);
            var objectSid = sourceContext.GetPropertyValue(Constants.Objectsid);
            sourceContext.GetPropertyValue(Constants.Objectclass);
            var distinguishedName = sourceContext.GetPropertyValue(Constants.Distinguishedname);
            isWellKnown = sourceContext.GetPropertyValue(Constants.Iswellknown);
            var name = sourceContext.GetPropertyValue(Constants.Cn);
            samAccountType = sourceContext.GetPropertyValue(Constants.Samaccounttype);

            var objectClass = ReadObjectClass(sourceContext);

            this.UpdateCommonProperties(destinationContext, objectGuid, distinguishedName, name, objectSid, objectClass, samAccountType);

            if (!string.IsNullOrEmpty(isWellKnown))
            {
                destinationContext.UpdatePropertyValue(Constants.Iswellknown, isWellKnown);
            }

            var result = destinationContext;

            // Cast throws InvalidCastException if any member is not an AicUser. An empty member
            // list leaves memberextended unset.
            if (members.Any())
            {
                var groupMembers = members
                    .Cast<AicUser>()
                    .Select(ConvertMemberTo);

                var memberExtended = MemberExtendedParser.ConvertTo(groupMembers);
                result.UpdatePropertyValue(Constants.Memberextended, memberExtended);
            }

            return result;
        }
        private Tuple<Guid, string> ConvertMemberTo(AicUser member)
        {
            // A non-empty CustomSid takes priority over Sid.
            var sid = string.IsNullOrEmpty(member.CustomSid)
                ? member.Sid.ToString()
                : member.CustomSid;

            return new Tuple<Guid, string>(member.Guid, sid);
        }

        public static string ReadObjectClass(IObjectPropertiesContext context)
        {
            return TypeManager.GetObjectType(context.GetPropertyValue(Constants.Objectclass));
        }

        public ObjectPropertiesContext UpdateMemberObjectProperties(IObjectPropertiesContext sourceContext)
        {
            var destinationContext = new ObjectPropertiesContext(sourceContext.ObjectId);
            string name, distinguishedName, objectSid, objectClass, samAccountType, groupType;

            distinguishedName = sourceContext.GetPropertyValue(Constants.Distinguishedname);
            var objectGuid = sourceContext.GetPropertyValue(Constants.Objectguid);
            bool wellKnownObject;
            // The wellKnownObject flag set here decides below whether the SID goes into objectsid
            // or into distinguishedname.
            objectSid = AicObjectSidReader.Read(sourceContext, out wellKnownObject);
            samAccountType = sourceContext.GetPropertyValue(Constants.Samaccounttype);
            name = sourceContext.GetPropertyValue(Constants.Cn);
            groupType = sourceContext.GetPropertyValue(Constants.Grouptype);
            objectClass = ReadObjectClass(sourceContext);

            // Only computer objects get memberextended, and only when IsAccountActive returns
            // true; inactive computers and all other classes leave it unset.
            if (objectClass.IsOfType(Constants.Computer))
            {
                var isAccountActive = IsAccountActive(sourceContext);
                if (isAccountActive)
                {
                    destinationContext.UpdatePropertyValue(Constants.Memberextended, AicAccountStatusProvider.Enabled);
                }
            }
            
            this.UpdateCommonProperties(destinationContext, objectGuid, distinguishedName, name, wellKnownObject ? string.Empty : objectSid, objectClass, samAccountType);

            if (!string.IsNullOrEmpty(groupType))
            {
                destinationContext.UpdatePropertyValue(Constants.Grouptype, groupType);
            }

            // For well-known objects, the SID overwrites the distinguishedname written by
            // UpdateCommonProperties, and objectsid stays unset because an empty string was
            // passed.
            if (wellKnownObject)
            {
                destinationContext.UpdatePropertyValue(Constants.Distinguishedname, objectSid);
            }

            return destinationContext;
        }
        /// <summary>
        /// Null or empty values are skipped, so absent source properties never appear as entries in
        /// the destination.
        /// </summary>
        private void UpdateCommonProperties(ObjectPropertiesContext destinationContext, string objectGuid, string distinguishedName, string name, string objectSid, string objectClass, string samAccountType)
        {
            UpdatePropertyIfNotEmpty(destinationContext, Constants.Objectguid, objectGuid);
            UpdatePropertyIfNotEmpty(destinationContext, Constants.Samaccounttype, samAccountType);
            UpdatePropertyIfNotEmpty(destinationContext, Constants.Distinguishedname, distinguishedName);
            UpdatePropertyIfNotEmpty(destinationContext, Constants.Objectsid, objectSid);
            UpdatePropertyIfNotEmpty(destinationContext, Constants.Objectclass, objectClass);
            UpdatePropertyIfNotEmpty(destinationContext, Constants.Cn, name);
        }
        private static void UpdatePropertyIfNotEmpty(IObjectPropertiesContext context, string propertyName, string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return;
            }

            context.UpdatePropertyValue(propertyName, value);
        }

        /// <summary>
        /// Returns the memberextended value when found, matched by name without regard to case, or
        /// an empty string otherwise.
        /// </summary>
        public static string ReadMemberExtended(IConfRepObject snapshotObject)
        {
            // The first entry whose ObjectOriginalPropertyName matches wins, and any later
            // duplicates are ignored.
            var wellKnownValue = snapshotObject.MetaInformation.FirstOrDefault(propertyValue => string.Equals(propertyValue.ObjectProperty.ObjectOriginalPropertyName, Constants.Memberextended, StringComparison.OrdinalIgnoreCase));

            if (wellKnownValue == null)
            {
                return string.Empty;
            }

            return wellKnownValue.Value;
        }
        /// <summary>
        /// Concatenates domainName, Constants.BackSlash and value without checks, and a null
        /// argument concatenates as empty.
        /// </summary>
        public static string ConvertToNetBiosName(string domainName, string value)
        {
            return domainName + Constants.BackSlash + value;
        }

        private ObjectPropertiesContext CreateDomainInfoContext()
        {
            SecurityIdentifier objectSid;
            Guid objectGuid;            
            // AicPropertyNames.DomainInfoObjectId serves both as the record's ObjectId and, as
            // text, as its objectclass value. The fully qualified domain name goes into
            // distinguishedname, and the distinguished name goes into fsmodistinguishedname.
            var writeContext = new ObjectPropertiesContext(AicPropertyNames.DomainInfoObjectId);

            objectSid = this.Snapshot.DomainInfo.Sid;
            objectGuid = AicPropertyNames.DomainInfoObjectId;
            writeContext.UpdatePropertyValue(Constants.Objectclass, objectGuid.ToString());
            writeContext.UpdatePropertyValue(Constants.Distinguishedname, this.Snapshot.DomainInfo.FullyQualifiedDomainName);
            writeContext.UpdatePropertyValue(Constants.Cn, this.Snapshot.DomainInfo.NetBiosName);
            writeContext.UpdatePropertyValue(Constants.Fsmodistinguishedname, this.Snapshot.DomainInfo.DistinguishedName);
            // objectSid.Value throws NullReferenceException if DomainInfo.Sid is null, and this
            // happens on the first successful group conversion.
            writeContext.UpdatePropertyValue(Constants.Objectsid, objectSid.Value);

            return writeContext;
        }
        /// <summary>
        /// Reads the useraccountcontrol value. Returns true only when it parses as an int with the
        /// 2 bit clear. For example, 4096 gives true and 4098 gives false. An empty or non-numeric
        /// value gives false.
        /// </summary>
        private static bool IsAccountActive(IObjectPropertiesContext sourceContext)
        {
            var accountExpirationDate = sourceContext.GetPropertyValue(Constants.Useraccountcontrol);
            if (string.IsNullOrEmpty(accountExpirationDate))
            {
                return false;
            }

            int intAccountExpirationDate;
            if (!int.TryParse(accountExpirationDate, out intAccountExpirationDate))
            {
                return false;
            }

            const int AccountStatus = 2;

            return (intAccountExpirationDate & AccountStatus) != AccountStatus;
        }
        private void CreateDomainInfoMemberExtended()
        {
            // AppendDomainDistinguishedName serves as the callback, so the header ends with a tab
            // and the domain distinguished name, the same layout ConvertToString gives to ordinary
            // records.
            this.MemberExtended = AlertDumpStringConvertor.ConvertToAlertDumpString(this.CreateDomainInfoContext(), false, this.AppendDomainDistinguishedName);
        }
        private void AppendDomainDistinguishedName(StringBuilder stringBuilder)
        {
            this.FillStringBuilder(stringBuilder, this.Snapshot.DomainInfo.DistinguishedName);
        }
    }
}
