/*
 * Fills each given group with its members and owners, read from Graph through tree collectors, and
 * yields each group once its lookups are done. The method is an iterator, so no Graph call is made
 * until the caller enumerates, and groups are handled one at a time. The options decide which of
 * the two lookups run. For each group and each lookup, a fresh collector is created and disposed.
 */
using System;
using System.Collections.Generic;
using Ellavan.Common.AzureApi;
using Ellavan.Common.MicrosoftGraph;

namespace Ellavan.O365.AzureAd.MsGraph
{
    public class Office365GroupCollector: IOffice365MembershipCollector
    {
        private readonly Office365GroupCollectorOptions mOptions;

        public Office365GroupCollector(Office365GroupCollectorOptions options = null)
        {
            mOptions = options ?? new Office365GroupCollectorOptions();
        }

        public Office365GroupCollectorOptions Options => mOptions;

        public IEnumerable<Office365Group> Collect(IGraphApiConnection connection, IEnumerable<Office365Group> groups)
        {
            var collectorFactory = new TreeCollectorFactory();

            foreach (var group in groups)
            {
                if (Options.IncludeMembership)
                {
                    using var collector = collectorFactory.CreateGroupMembershipCollector(connection, null, false);
                    // The group's ObjectId must be a GUID string, or the Guid constructor throws
                    // and enumeration stops at this group.
                    foreach (var item in collector.Collect(new Guid(group.Group.ObjectId)))
                    {
                        group.Members.Add(item);
                    }
                }

                if (Options.IncludeOwnership)
                {
                    using var collector = collectorFactory.CreateGroupOwnersCollector(connection, null, false);
                    foreach (var item in collector.Collect(new Guid(group.Group.ObjectId)))
                    {
                        group.Owners.Add(item);
                    }
                }

                // The same instance that was passed in is returned, with its Members and Owners
                // lists extended in place.
                yield return group;
            }
        }
    }
}
