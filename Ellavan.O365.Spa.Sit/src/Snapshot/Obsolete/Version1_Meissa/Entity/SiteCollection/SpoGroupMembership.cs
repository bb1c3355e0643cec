/*
 * Links one principal to one group by their integer ids and converts that pair to and from a
 * two-field CSV line.
 */
using Ellavan.Spa.Common.Obsolete.Meissa_9_96;

namespace Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version1_Meissa.Entity.SiteCollection
{
    class SpoGroupMembership
    {
        public SpoGroupMembership(int groupId, int principalId)
        {
            GroupId = groupId;
            PrincipalId = principalId;
        }

        public int GroupId { get; }
        public int PrincipalId { get; }

        public static string ConvertToCsv(SpoGroupMembership entry)
        {
            string[] parts = new string[]
            {
                entry.GroupId.ToString(),
                entry.PrincipalId.ToString(),
            };

            return CsvHelper.Join(parts);
        }

        public static SpoGroupMembership ConvertFromCsv(string content)
        {
            // Group id comes first and principal id second, as ConvertToCsv writes them. Because
            // both are plain integers, swapping the order on either side would still parse but
            // would assign each id to the wrong property.
            string[] parts = CsvHelper.Split(content, numberOfParts: 2);

            return new SpoGroupMembership(groupId: int.Parse(parts[0]), principalId: int.Parse(parts[1]));
        }
    }
}
