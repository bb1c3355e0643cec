/*
 * Adds to a group's members the snapshot objects whose primary group is that group, keeping only
 * objects whose normalized object class is a key of AicSnaphotMemberReader.AicMemberTypes. Each
 * kept object becomes an AicUser with PrimaryGroup set to the group's Guid. Identity comes from
 * AicObjectSidReader: a real Sid property yields a SecurityIdentifier, while a missing one yields
 * a Guid-based CustomSid and a null Sid.
 */
using System.Security.Principal;
using Ellavan.ADA.ActiveDirectory.Services;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.MembershipTracking;
using Ellavan.ADA.Common.Snapshot;

namespace Ellavan.ADA.AicIntegration
{
    /// <summary>
    /// Reads Custom AD primary groups
    /// </summary>
    public class AicPrimaryGroupProvider : PrimaryGroupProvider
    {
        public AicPrimaryGroupProvider(IObjectPropertiesReadOnlyStorage<SecurityIdentifier> sidStorage, IObjectPropertiesReadOnlyStorage<int> primaryStorage)
            : base(sidStorage, primaryStorage)
        {
        }

        /// <summary>
        /// Get custom AD primary group
        /// </summary>
        public override void SetPrimaryGroupPrincipals(Group group)
        {
            IObjectPropertiesContext ctx = null;

            // The id obtained from the group's SID is the key for looking up objects in
            // primaryStorage.
            int primaryGroupId = GetPrimaryGroupToken(group.Sid.Value);

            foreach (IObjectPropertiesContext item in primaryStorage.GetObjectProperties(primaryGroupId))
            {
                ctx = item;

                // Null entries from storage are skipped.
                if (ctx == null)
                {
                    continue;
                }
                
                string objectClassValue = ctx.GetPropertyValue(@"objectclass");

                if (!string.IsNullOrEmpty(objectClassValue))
                {
                    // The raw objectclass is normalized by TypeManager before the lookup, the same
                    // way CreateUser sets ObjectType.
                    objectClassValue = TypeManager.GetObjectType(objectClassValue);

                    if (AicSnaphotMemberReader.AicMemberTypes.ContainsKey(objectClassValue))
                    {
                        var user = CreateUser(ctx);
                        user.PrimaryGroup = group.Guid;
                        group.Members.Add(user);
                    }
                }
            }
        }

        /// <summary>
        /// Creates AicUser
        /// </summary>
        /// <param name="ctx">Context</param>
        /// <returns>User</returns>
        protected override User CreateUser(IObjectPropertiesContext ctx)
        {
            string objectClassValue = ctx.GetPropertyValue(@"objectclass");
            string userSid;
            bool isCustomSid;

            userSid = AicObjectSidReader.Read(ctx, out isCustomSid);

            // Exactly one of Sid and CustomSid carries the identity: Sid is null for a generated
            // id, CustomSid is empty for a real one.
            User user = new AicUser
            {
                Guid = ctx.ObjectId,
                Name = ctx.GetPropertyValue(@"name"), //Attempt to retrieve from object itself
                ObjectType = !string.IsNullOrEmpty(objectClassValue) ? TypeManager.GetObjectType(objectClassValue) : string.Empty,
                Sid = !isCustomSid ? new SecurityIdentifier(SidHelper.GetSnapshotSidBytes(userSid), 0) : null,
                CustomSid = isCustomSid ? userSid : string.Empty
            };

            return user;
        }        
    }
}
