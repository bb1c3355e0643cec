/*
 * Fills a group's member tree by calling a handler for each group's direct members and recursing
 * into subgroups found for the first time. A per-walk dictionary maps each Guid to one Group
 * instance, so shared subgroups and cycles are linked rather than expanded again. A Guid-keyed
 * cache is locked on every access and kept across calls. When a walk finishes, every group from it
 * goes into the cache. A later call whose root is already cached copies the cached member list
 * instead of walking.
 */
using System;
using System.Collections.Generic;
using Ellavan.Common.Services.Data;

namespace Ellavan.ADA.ActiveDirectory.Services
{
    public class MembershipTraversal : IDisposable
    {
        public void Traverse(Group root,Func<Group, IEnumerable<SecurityPrincipal>> handler)
        {
            Group cached;

            lock (cache)
            {
                cached = cache.Get(root.Guid);
            }

            if (cached == null)
            {
                var resolved = new Dictionary<Guid, Group>
                {
                    { root.Guid,root }
                };

                // Registering the root first makes members that point back at it link to this
                // instance instead of expanding it again.
                Traverse(root, handler, resolved);

                // Each entry is locked and added separately, and a Guid that is already cached
                // keeps its existing instance.
                foreach (var entry in resolved)
                {
                    lock (cache)
                    {
                        if (cache.Get(entry.Key) == null)
                        {
                            cache.Add(entry.Key, entry.Value);
                        }
                    }
                }

                lock (cache)
                {
                    if (cache.Get(root.Guid) == null)
                    {
                        cache.Add(root.Guid, root);
                    }
                }

                return;
            }

            // With the same instance, Clear would empty the very list the loop then copies from,
            // leaving the root with no members.
            if (ReferenceEquals(cached, root))
            {
                return;
            }

            root.Members.Clear();

            foreach (var m in cached.Members)
            {
                root.Members.Add(m);
            }
        }

        private void Traverse(Group group, Func<Group, IEnumerable<SecurityPrincipal>> handler, IDictionary<Guid, Group> resolved)
        {
            // Subgroups are expanded only after this group's whole member list is built.
            var subgroups = new List<Group>();

            foreach (var member in handler(group))
            {
                switch (member)
                {
                    case Group memberGroup:
                        Group clone;

                        lock (cache)
                        {
                            clone = cache.Get(member.Guid);
                        }

                        if (clone == null)
                        {
                            if (resolved.TryGetValue(member.Guid,out var known))
                            {
                                group.Members.Add(known);

                                break;
                            }

                            group.Members.Add(member);
                            subgroups.Add(memberGroup);
                            resolved.Add(memberGroup.Guid, memberGroup);

                            break;
                        }

                        // Here the group already resolved under the same Guid is linked to the
                        // group being walked.
                        if (resolved.TryGetValue(member.Guid,out var owner))
                        {
                            group.Members.Add(owner);

                            break;
                        }

                        // A cached group is linked and registered but not queued, so its members
                        // come from the cache rather than another handler call.
                        resolved.Add(member.Guid, clone);
                        group.Members.Add(clone);

                        break;
                    default:
                        group.Members.Add(member);

                        break;
                }
            }

            foreach (var subgroup in subgroups)
            {
                Traverse(subgroup, handler, resolved);
            }
        }

        LruCache<Guid, Group> cache = new LruCache<Guid, Group>(20000);

        public void Dispose()
        {
            cache = null;
        }
    }
}
