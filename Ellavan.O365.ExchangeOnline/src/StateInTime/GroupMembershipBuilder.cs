/*
 * Collects groups through Process and then yields a reduced set of them from GetGroups. Process
 * records each new group in two maps keyed by Guid. failedGroups keeps every group seen, while
 * allGroups keeps only groups not reached by walking the members of another processed group.
 * GetGroups builds an id set from allGroups with BuildGraph and looks each id up in failedGroups.
 * Every Process call therefore has to come before GetGroups is enumerated.
 */
using System;
using System.Collections.Generic;
using Ellavan.ADA.ActiveDirectory.Services;
using Ellavan.ADA.ActiveDirectory.Services.Principal;
using Ellavan.Common.Services;

namespace Ellavan.O365.ExchangeOnline.StateInTime
{
    class GroupMembershipBuilder
    {
        readonly System.Diagnostics.Stopwatch sw;
        /// <summary>
        /// Groups not found nested under another processed group; BuildGraph starts its walk from
        /// these roots.
        /// </summary>
        readonly Dictionary<Guid, Group> allGroups = new Dictionary<Guid, Group>();
        /// <summary>
        /// Every group recorded, whether processed directly or reached through nesting; GetGroups
        /// resolves its ids here.
        /// </summary>
        readonly Dictionary<Guid, Group> failedGroups = new Dictionary<Guid, Group>();

        public GroupMembershipBuilder()
        {
            sw = new System.Diagnostics.Stopwatch();
        }

        public IEnumerable<Group> GetGroups()
        {
            var watch = new System.Diagnostics.Stopwatch();
            watch.Start();
            // GetGroups is an iterator, so BuildGraph and its timing run only when enumeration
            // begins, not when GetGroups is called.
            var groupIds = BuildGraph();
            watch.Stop();

            System.Diagnostics.Trace.TraceInformation(
                "BuildGraph finished, elapsed[ms]: {0}, [min]: {1}",
                watch.ElapsedMilliseconds,
                watch.Elapsed.TotalMinutes);

            foreach (var groupId in groupIds)
            {
                var group = this.failedGroups[groupId];
                yield return group;
            }
        }

        IEnumerable<Guid> BuildGraph()
        {
            // Starts with every root id, then loses the ids marked for removal and gains the ids
            // of the recorded nested members.
            var helper = new HashSet<Guid>();

            System.Diagnostics.Trace.TraceInformation(
                "GetGroups started, elapsed[ms]: {0}, [min]: {1}",
                this.sw.ElapsedMilliseconds,
                this.sw.Elapsed.TotalMinutes);

            var newMembers = new List<SecurityPrincipal>();
            var groupsToRemove = new List<Guid>();

            foreach (var g in this.allGroups)
            {
                helper.Add(g.Key);

                PrincipalVisitor.Visit(
                    g.Value,
                    (Action<SecurityPrincipal, IEnumerable<Group>>)
                    ((sp, groups) =>
                    {
                        // Collects the entry in groups matching sp and every group after it; for
                        // example, groups [A, B, C] with sp = B gives result [B, C], sends C to
                        // groupsToRemove and leaves B in tmpIDs.
                        var result = new List<Group>();
                        bool bStarted = false;
                        var tmpIDs = new List<Guid>();
                        foreach (var grpnested in groups)
                        {
                            if (bStarted)
                            {
                                result.Add(grpnested);
                                groupsToRemove.Add(grpnested.Guid);
                            }
                            else
                            {
                                if (grpnested.Guid == sp.Guid)
                                {
                                    bStarted = true;
                                    result.Add(grpnested);
                                    tmpIDs.Add(grpnested.Guid);
                                }
                            }
                        }
                        // sp's own id is removed only when at least one group follows it; with sp
                        // = C in the example above, result is [C] and nothing is recorded.
                        if (result.Count > 1)
                        {
                            groupsToRemove.AddRange(tmpIDs);
                            for (var i = 0; i < result.Count; i++)
                            {
                                // Each pass pairs the head of result with the next entry, removes
                                // that entry from the head's Members, shifts result left, and
                                // records the entry as a new member.
                                var tmpGrp = result[0].Clone() as Group;

                                var grpNested = result[1].Clone();
                                tmpGrp.Members.Remove(grpNested);
                                result = result.ShiftLeft(1);

                                newMembers.Add(grpNested);
                            }
                        }
                    })
                );
            }

            // Removals run before additions, so an id that is both removed and listed in
            // newMembers stays in the returned set.
            foreach (var g in groupsToRemove)
            {
                helper.Remove(g);
            }

            foreach (var newMem in newMembers)
            {
                helper.Add(newMem.Guid);
            }

            return helper;
        }

        public void Process(Group e)
        {
            this.ProcessGroup(e);
        }

        void ProcessGroup(Group e)
        {
            Group group;
            // A group already seen, directly or as a nested member, is skipped entirely, so a
            // repeated group or an earlier nested one never becomes a root.
            if (!this.failedGroups.ContainsKey(e.Guid))
            {
                this.failedGroups.Add(e.Guid, e);

                this.allGroups.Add(e.Guid, e);

                foreach (var tmpMem in e.Members)
                {
                    // Only nested groups are walked; users and other principals are ignored.
                    if (!(tmpMem is Group))
                        continue;
                    group = tmpMem as Group;

                    var tmpGroup = group;
                    PrincipalVisitor.Visit(
                        tmpGroup,
                        (Action<SecurityPrincipal, IEnumerable<Group>>)
                        ((sp, groups) =>
                        {
                            var sgrp = sp as Group;
                            // Skips non-groups and e itself, so a membership cycle leading back to
                            // e does not remove e from allGroups.
                            if (sgrp == null || sgrp.Guid == e.Guid)
                                return;

                            // A group reached through e stops being a root, even if it was
                            // processed on its own earlier.
                            this.allGroups.Remove(sgrp.Guid);

                            if (!this.failedGroups.ContainsKey(sgrp.Guid))
                            {
                                this.failedGroups.Add(sgrp.Guid, sgrp);
                            }

                        })
                    );
                }
            }
        }
    }
}
