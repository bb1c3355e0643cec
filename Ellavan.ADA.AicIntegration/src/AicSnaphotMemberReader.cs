/*
 * Builds group-membership rows from one compressed domain snapshot file. ConvertTo opens the
 * snapshot and reads the domain info record, which supplies the GUID used as a name prefix and the
 * host name. It then hands each group's member and foreign-member text to
 * ProcessForeignMembership, which parses principals and asks AppendMemberToGroup for one row each.
 * AppendMemberToGroup looks each member up by GUID in the same open snapshot. It drops members it
 * cannot find and members whose class has no entry in AicMemberTypes.
 */
namespace Ellavan.ADA.AicIntegration
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Security.Principal;

    using Ellavan.ADA.ActiveDirectory.Services;
    using Ellavan.ADA.Common;
    using Ellavan.ADA.Common.IO;
    using Ellavan.ADA.Common.MembershipTracking;
    using Ellavan.ADA.Common.Snapshot;
    using Ellavan.ADA.Common.Snapshot.Generated;
    using Ellavan.ADA.Common.Utils;
    using Ellavan.Auditing.Services;
    using Ellavan.Common.Services;
    using Ellavan.Common.Services.IO;

    internal class AicSnaphotMemberReader : IAicSnaphotMemberReader
    {
        /// <summary>
        /// Maps snapshot object classes to member types, so foreign security principals and persons
        /// both count as users. A class missing here makes AppendMemberToGroup skip the member, so
        /// a new member class needs a new row.
        /// </summary>
        internal static Dictionary<string, AicMemberType> AicMemberTypes = new Dictionary<string, AicMemberType>()
                                                                                         {
                                                                                             { ObjectClass.FOREIGNSECURITYPRINCIPAL, AicMemberType.User },
                                                                                             { ObjectClass.GROUP, AicMemberType.Group },
                                                                                             { ObjectClass.PERSON, AicMemberType.User },
                                                                                             { ObjectClass.COMPUTER, AicMemberType.Computer },
                                                                                             { ObjectClass.USER, AicMemberType.User }
                                                                                         };

        /// <summary>
        /// Turns a SID as stored in the snapshot into bytes through SidHelper and reads it from
        /// offset 0. Callers take .Value to get the S-1-... string form.
        /// </summary>
        internal static SecurityIdentifier ConvertByteSidTo(string sid)
        {
            return new SecurityIdentifier(SidHelper.GetSnapshotSidBytes(sid), 0);
        }

        public AicGroupMembershipData ConvertTo(string filePath, string domain, System.DateTime scanTime)
        {
            // Temp names are created in the snapshot's own directory. The using block below
            // disposes the stream from BeginUsingStream, so every snapshot read must finish before
            // ConvertTo returns.
            var tempNameCreator = new DirectoryTempFileNameCreator(Path.GetDirectoryName(filePath));
            var compressedFile = new CompressedFile(filePath);
            System.IO.FileStream tempNameStream = compressedFile.BeginUsingStream(tempNameCreator);
            var tempNames = tempNameStream;
            using (tempNames)
            {
                var tempSnap = new DomainSnapshot(tempNames, domain);
                var domainSnapShot = tempSnap;
                // First() throws if the snapshot has no domain info record. The record's object
                // GUID becomes the prefix for NetBIOS-style names, and its name becomes HostName.
                IObjectPropertiesContext domainInfo = domainSnapShot.Storage.ObjectTypeStorage.GetObjectProperties(AicPropertyNames.DomainInfoObjectId.ToString()).First();
                string domainPrefix = domainInfo.GetPropertyValue(SchemaPropertyAttributes.OBJECT_GUID);
                string targetServer = domainInfo.GetPropertyValue(SchemaPropertyAttributes.NAME);
                List<AicGroupMembership> groupMembership = new List<AicGroupMembership>();
                foreach (var group in domainSnapShot.Storage.ObjectTypeStorage.GetObjectProperties(ObjectClass.GROUP))
                {
                    string members = group.GetPropertyValue(SchemaPropertyAttributes.MEMBER);
                    string foreignMembers = group.GetPropertyValue(SchemaPropertyAttributes.FOREIGN_MEMBER);
                    // A group is skipped only when both lists are empty. If just one has text, the
                    // call for the other returns an empty list at once.
                    if (!(string.IsNullOrEmpty(members) && string.IsNullOrEmpty(foreignMembers)))
                    {
                        string groupName = group.GetPropertyValue(SchemaPropertyAttributes.SAM_ACCOUNT_NAME);
                        string groupSid = group.GetPropertyValue(SchemaPropertyAttributes.OBJECT_SID);
                        // Both lists go through the same parser, so direct and foreign members
                        // come out as rows of the same shape, with the member-list rows added
                        // first.
                        groupMembership.AddRange(this.ProcessForeignMembership(groupName, groupSid, members, domainSnapShot, domainPrefix));
                        groupMembership.AddRange(this.ProcessForeignMembership(groupName, groupSid, foreignMembers, domainSnapShot, domainPrefix));
                    }
                }

                var aicMembership = new AicGroupMembershipData { ScanTime = scanTime, HostName = targetServer, AicGroupMembership = groupMembership };
                return aicMembership;
            }
        }

        private IEnumerable<AicGroupMembership> ProcessForeignMembership(string groupName, string groupSid, string rawMembers, DomainSnapshot tempSnap, string domainPrefix)
        {
            var aicGroupMemberShips = new List<AicGroupMembership>();
            // Null or empty text yields an empty list without calling the parser.
            if (string.IsNullOrEmpty(rawMembers))
            {
                return aicGroupMemberShips;
            }

            foreach (SecurityPrincipal currentMemberEntity in MemberExtendedParser.ParseSecurityPrincipals(rawMembers))
            {
                // Null means the member was not found or its class is not mapped, and the member
                // is skipped. For example, a group with three parsed members, one unknown GUID and
                // one unmapped class yields one row.
                var currentMember = AppendMemberToGroup(tempSnap, domainPrefix, groupName, groupSid, currentMemberEntity);
                if (currentMember == null)
                {
                    continue;
                }
                
                aicGroupMemberShips.Add(currentMember);
            }

            return aicGroupMemberShips;
        }       

        private AicGroupMembership AppendMemberToGroup(DomainSnapshot tempSnap, string domainPrefix, string groupName, string groupSid, SecurityPrincipal currentMemberEntity)
        {
            // The ?. handles a null lookup result and FirstOrDefault handles an empty one. Both
            // end in the verbose trace and a null return.
            IObjectPropertiesContext objectProperties = tempSnap.Storage.ObjectGuidStorage.GetObjectProperties(currentMemberEntity.Guid)?.FirstOrDefault();
            if (objectProperties == null)
            {
                TraceHelper.TraceVerbose($"Cannot find snapshot record for user with GUID {currentMemberEntity.Guid} in domain {groupName}");
                return null;
            }
            string currClass = AicSnaphotMemberConvertor.ReadObjectClass(objectProperties);
            // The dictionary uses the default string comparer, so the class text must match a key
            // exactly, including case.
            if (!AicMemberTypes.ContainsKey(currClass))
            {
                return null;
            }

            string originalSam = objectProperties.GetPropertyValue(SchemaPropertyAttributes.ORIGINALSAMACCOUNT_NAME);
            string memberSid = objectProperties.GetPropertyValue(SchemaPropertyAttributes.OBJECT_SID);
            string memberName = objectProperties.GetPropertyValue(SchemaPropertyAttributes.SAM_ACCOUNT_NAME);
            string foreignMemberDisplayName = objectProperties.GetPropertyValue(SchemaPropertyAttributes.MEMBER_DISPLAY_NAME);
            string originalMemberName = memberName;
            // Only computers fall back. For any other class, an empty SAM account name is passed
            // on unchanged.
            if (ObjectClass.COMPUTER.EqualsOrdinalIgnoreCase(currClass) && string.IsNullOrEmpty(memberName))
            {
                // fallback for computer:
                // for old stored computer, we just have OriginalSamAccountName stored. We validate OriginalSamAccountName > empty > SamAccount
                originalMemberName = originalSam;
            }
            
            AicMemberType objType = AicMemberTypes[currClass];

            bool isDisabled = false;
            // Only users get a disabled flag. bool.TryParse sets isDisabled to true only for the
            // text "true" in any case, and leaves it false for any other value, including null.
            if (objType == AicMemberType.User)
            {
                bool.TryParse(objectProperties.GetPropertyValue(SchemaPropertyAttributes.SAM_USER_ACCOUNT_CONTROL), out isDisabled);
            }

            // When a BINARY_SID property is present, its text is used as MemberSid as it stands.
            // Otherwise OBJECT_SID is converted through ConvertByteSidTo.
            bool gotPrincialSid = objectProperties.TryGetPropertyValue(SchemaPropertyAttributes.BINARY_SID, out string sid);

            // Group and member names get the domain prefix applied by ConvertToNetBiosName before
            // unescaping, while the display name is only unescaped. GroupSid always goes through
            // ConvertByteSidTo.
            var aicGroupMembership = new AicGroupMembership
                                         {
                                             GroupName = CharacterEscaper.UnescapeString(AicSnaphotMemberConvertor.ConvertToNetBiosName(domainPrefix, groupName)),
                                             GroupSid = ConvertByteSidTo(groupSid).Value,
                                             MemberName = CharacterEscaper.UnescapeString(AicSnaphotMemberConvertor.ConvertToNetBiosName(domainPrefix, originalMemberName)),
                                             MemberDisplayName = CharacterEscaper.UnescapeString(foreignMemberDisplayName),
                                             MemberSid = gotPrincialSid? sid : ConvertByteSidTo(memberSid).Value,
                                             MemberType = objType,
                                             IsDisabled = isDisabled
                                         };
            return aicGroupMembership;
        }
    }
}
