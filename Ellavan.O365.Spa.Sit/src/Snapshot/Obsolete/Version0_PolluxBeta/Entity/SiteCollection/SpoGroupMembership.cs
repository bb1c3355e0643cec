/*
 * Records that a principal belongs to a group as a pair of integer ids. The pair is converted to
 * and from a CSV row, written and read in the order group id, principal id.
 */
using System;


using Ellavan.Spa.Common.Obsolete.Meissa_9_96;

namespace Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version0_PolluxBeta.Entity.SiteCollection
{
    internal class SpoGroupMembership
    {
        public SpoGroupMembership(int groupId, int principalId)
        {
            this.GroupId = groupId;
            this.PrincipalId = principalId;
        }

        public int GroupId { get; }
        public int PrincipalId { get; }

        public static string ConvertToCsv(SpoGroupMembership instance)
        {
            string[] forCsv =
            {
                instance.GroupId.ToString(),
                instance.PrincipalId.ToString()
            };

            return CsvHelper.Join(forCsv);
        }

        public static SpoGroupMembership ConvertFromCsv(string instance)
        {
            // Both fields go through int.Parse, so an empty or non-numeric field throws instead of
            // yielding zero.
            var items = CsvHelper.Split(instance, totalItems: 2);
            return new SpoGroupMembership(
                int.Parse(items[0]),
                int.Parse(items[1]));
        }
    }
}
