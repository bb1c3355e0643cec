/*
 * Sorts snapshot principals into a set of ids to track and seeds at most one extra membership
 * link. Each principal is tested against the settings: the everyone and authenticated-users checks
 * take precedence, and any other principal is kept if one of the desired-principal predicates
 * matches it. Both results are computed once, in the constructor, and exposed through Principals
 * and Membership.
 */
using Ellavan.Spa.Sit.Snapshot.Entity.Common;
using System;
using System.Collections.Generic;

namespace Ellavan.Spa.Sit.Snapshot.Processor.EveryoneSharedObjects
{
    class DesiredPrincipalsStorage
    {
        private readonly EveryoneSharedSnapshotProcessorSettings settings;
        private ICollection<int> principals;
        private ICollection<PrincipalMembership> membership;

        public DesiredPrincipalsStorage(IEnumerable<Principal> principals, EveryoneSharedSnapshotProcessorSettings everyoneSharedSnapshotProcessorSettings)
        {
            settings = everyoneSharedSnapshotProcessorSettings;
            SavePrincipalsAndMembershipState(principals);
        }

        public ICollection<int> Principals { get => principals; private set => principals = value; }
        public ICollection<PrincipalMembership> Membership { get => membership; private set => membership = value; }

        private void SavePrincipalsAndMembershipState(IEnumerable<Principal> principals)
        {
            // -1 means "not found"; if several principals pass the same check, the last one seen
            // wins.
            var EveryonePrincIpalId = -1;
            var AuthenticatedUsersPrincipalId = -1;

            Principals = new HashSet<int>();
            foreach (var principal in principals)
            {
                // Order matters: a principal that passes the everyone check is never tested as
                // authenticated users or against DesiredPrincipalsFunc.
                if (settings.IsPrincipalEveryoneFunc(principal))
                {
                    EveryonePrincIpalId = principal.Id;
                    Principals.Add(principal.Id);
                }
                else
                if (settings.IsPrincipalAuthUsers(principal))
                {
                    AuthenticatedUsersPrincipalId = principal.Id;
                    Principals.Add(principal.Id);
                }
                else
                {
                    // The loop stops at the first matching predicate because the id only needs
                    // adding once; the HashSet also ignores duplicate ids.
                    foreach (var func in settings.DesiredPrincipalsFunc)
                    {
                        if (func(principal))
                        {
                            Principals.Add(principal.Id);
                            break;
                        }
                    }
                }
            }
            Membership = CreateDefaultMembership(EveryonePrincIpalId, AuthenticatedUsersPrincipalId);
        }

        private ICollection<Func<Principal, bool>> CreateDesiredPrincipalsFucns()
        {
            var result = new List<Func<Principal, bool>>();
            return result;
        }

        /// <summary>
        /// Creates one PrincipalMembership from the authenticated-users and everyone ids only when
        /// both were found (neither is -1); otherwise the returned list is empty.
        /// </summary>
        private ICollection<PrincipalMembership> CreateDefaultMembership(int everyoneid, int authenticateid)
        {
            var result = new List<PrincipalMembership>();

            if (everyoneid != -1 && authenticateid != -1)
            {
                result.Add(new PrincipalMembership(authenticateid, everyoneid));
            }

            return result;
        }
    }
}
