/*
 * Builds group membership trees from stored directory object properties and caches the pieces.
 * GetMembership returns a cached group for a guid or, on a miss, reads the object's properties and
 * hands the first entry to CreateGroup. CreateGroup walks that object's extended member list,
 * turning each principal into a child member or, for groups, recursing to build a child group. Two
 * LRU caches persist across calls and hold built groups and members, so later trees reuse nodes
 * built for earlier ones. Principals whose type or path is in the omit lists are left out of the
 * tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.ADA.ActiveDirectory.MembershipProvider;
using Ellavan.ADA.ActiveDirectory.Services;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.DBReporting;
using Ellavan.ADA.Common.MembershipTracking;
using Ellavan.ADA.Common.EllavanLists;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.Common.Services;
using Ellavan.Common.Services.Data;
using BasicGroup = Ellavan.ADA.SitServiceWorkflow.BasicGroup;
using BasicMember = Ellavan.ADA.SitServiceWorkflow.BasicMember;


namespace Ellavan.ADA.SitServiceWorkflow
{
    public class LightweightExpandedMembershipProvider : ILightweightMembershipProvider<Guid>, IDisposable
    {
        
        private readonly IObjectPropertiesReadOnlyStorage<Guid> _objectGuidStorage;
        private readonly IGroupCreator _groupCreator;
        private readonly IMemberCreator _memberCreator;
        private readonly IOmitContainer _omitOutputObjectsContainer;
        private readonly IOmitContainer _omitOutputPathContainer;

        /// <summary>
        /// Groups keyed by guid, capped at 20,000,000 entries; CreateGroup reads it too, so a
        /// nested group built for one root is reused when later roots contain it.
        /// </summary>
        private LruCache<Guid, BasicGroup> _hotMemberShipIndex = new LruCache<Guid, BasicGroup>(20000000);
        /// <summary>
        /// Non-group members keyed by guid, capped at 10,000,000 entries, so a principal listed in
        /// many groups is built once.
        /// </summary>
        private LruCache<Guid, BasicMember> _basicMemberDictionary = new LruCache<Guid, BasicMember>(10000000);

        public LightweightExpandedMembershipProvider(IObjectPropertiesReadOnlyStorage<Guid> objectGuidStorage, 
                                    IGroupCreator groupCreator, IMemberCreator memberCreator , IOmitListProvider omitListProvider)
        {
            _objectGuidStorage = objectGuidStorage;
            _groupCreator = groupCreator;
            _memberCreator = memberCreator;

            // The type and path omit lists are fetched once here and consulted for every principal
            // in CreateGroup.
            _omitOutputObjectsContainer = omitListProvider.GetObjectContainer();
            _omitOutputPathContainer = omitListProvider.GetPathContainer();
        }

        /// <summary>
        /// Returns null when the guid is neither cached nor found in storage; when storage returns
        /// several property sets, only the first builds the group.
        /// </summary>
        public BasicGroup GetMembership(Guid objectGuid)
        {
            BasicGroup group = _hotMemberShipIndex.Get(objectGuid);
            if (group == null)
            {
                var snapshotObjects = _objectGuidStorage.GetObjectProperties(objectGuid);
                // Per-call map of groups already built for this tree; CreateGroup registers each
                // new group under its ObjectGuid and checks the map by ObjectId before recursing.
                var pathToGroups = new Dictionary<Guid, BasicGroup>();
                if (snapshotObjects != null && snapshotObjects.Any())
                {
                    group = CreateGroup(snapshotObjects.First(), pathToGroups);
                    // Checked again because the recursive build may already have cached this guid,
                    // and only the first entry is kept.
                    if (_hotMemberShipIndex.Get(objectGuid) == null)
                    {
                        _hotMemberShipIndex.Add(objectGuid, group);
                    }
                }
            }
            else TraceHelper.TraceVerbose($"Group for {objectGuid} is taken from the cache");
            return group;
        }

        /// <summary>
        /// The memberExtended argument is ignored; the result is the same as GetMembership(id).
        /// </summary>
        public BasicGroup GetMembership(Guid id, string memberExtended = null) =>  GetMembership(id);

        /// <summary>
        /// Each principal in MemberExtended is resolved in order: cached group, cached member, then
        /// storage. A principal with no stored properties still becomes a member built from its
        /// guid and SID.
        /// </summary>
        private BasicGroup CreateGroup(IObjectPropertiesReadContext objectProperties, IDictionary<Guid, BasicGroup> pathToGroups)
        {
            SecurityPrincipal childGroupContext;
            IObjectPropertiesContext context;

            BasicGroup group = _groupCreator.Create(objectProperties);
            // Registered before the members are walked, so nested lookups in pathToGroups can find
            // this group while it is still being filled.
            pathToGroups.Add(group.ObjectGuid, group);
            foreach (var memberExtendedObject in MemberExtendedParser.ParseSecurityPrincipals(objectProperties.GetPropertyValue(Attributes.MemberExtended)))
            {

                childGroupContext = memberExtendedObject;

                BasicGroup parentedGroup = _hotMemberShipIndex.Get(childGroupContext.Guid);
                if (parentedGroup != null)
                {
                    group.ChildGroups.Add(parentedGroup);
                    continue;
                }
                BasicMember basicChildMember = _basicMemberDictionary.Get(childGroupContext.Guid);
                if (basicChildMember != null)
                {
                    group.ChildMembers.Add(basicChildMember);
                    continue;
                }
                var propertiesMember = _objectGuidStorage.GetObjectProperties(childGroupContext.Guid);
                context = propertiesMember?.FirstOrDefault();

                if (context == null)
                {
                    BasicMember basicMember = _memberCreator.Create(childGroupContext.Guid, childGroupContext.Sid.Value);
                    if (_basicMemberDictionary.Get(childGroupContext.Guid) == null)
                    {
                        _basicMemberDictionary.Add(childGroupContext.Guid, basicMember);
                    }
                    group.ChildMembers.Add(basicMember);
                    continue;
                }

                string objectType = null;
                string objectTypeToCheck = context.GetPropertyValue(Attributes.ObjectType);
                if (!string.IsNullOrEmpty(objectTypeToCheck))
                    objectType = TypeManager.GetObjectType(objectTypeToCheck);
                // A principal whose resolved type is in the object omit list, or whose path is in
                // the path omit list, is dropped entirely, neither member nor group; a missing
                // type or path never excludes it.
                if (string.IsNullOrEmpty(objectType) || !_omitOutputObjectsContainer.Contains(objectType))
                {
                    string path = context.GetPropertyValue(Attributes.Path);
                    if (string.IsNullOrEmpty(path) || !_omitOutputPathContainer.Contains(path))
                    {
                        // Anything not typed as a group, including objects with no recognized
                        // type, becomes a member.
                        if (string.IsNullOrEmpty(objectType) || !objectType.EqualsOrdinalIgnoreCase(ObjectTypes.Group))
                        {
                            BasicMember basicMember = _memberCreator.Create(context, childGroupContext.Sid.Value);
                            if (_basicMemberDictionary.Get(childGroupContext.Guid) == null)
                            {
                                _basicMemberDictionary.Add(childGroupContext.Guid, basicMember);
                            }
                            group.ChildMembers.Add(basicMember);
                        }
                        else
                        {
                            // Lookup order for a child group: shared cache by ObjectId, then
                            // groups built earlier in this call, then a recursive build.
                            BasicGroup basicGroup = _hotMemberShipIndex.Get(context.ObjectId);
                            if (basicGroup == null)
                            {
                                if (!pathToGroups.TryGetValue(context.ObjectId, out basicGroup))
                                {
                                    basicGroup = CreateGroup(context, pathToGroups);
                                }
                                // The result is cached under the principal's guid from
                                // MemberExtended, while the lookups above used context.ObjectId.
                                if (_hotMemberShipIndex.Get(childGroupContext.Guid) == null)
                                {
                                    _hotMemberShipIndex.Add(childGroupContext.Guid, basicGroup);
                                }
                            }
                            else
                            {
                                TraceHelper.TraceVerbose($"Group for {context.ObjectId} is taken from the cache");
                            }
                            group.ChildGroups.Add(basicGroup);
                        }
                    }
                }
            }

            return group;
        }
        
        /// <summary>
        /// Drops both caches; a later GetMembership call dereferences a null cache and throws
        /// NullReferenceException.
        /// </summary>
        public void Dispose()
        {
            _hotMemberShipIndex = null;
            _basicMemberDictionary = null;                  
        }
    }
}
