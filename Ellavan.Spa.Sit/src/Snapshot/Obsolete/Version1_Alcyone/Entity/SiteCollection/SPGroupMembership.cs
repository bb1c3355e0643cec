/*
 * Records one principal's membership in a group as a pair of ids and stores it as a two-field CSV
 * line, with the principal id first.
 */
using Ellavan.Spa.Common.Obsolete.Meissa_9_96;

namespace Ellavan.Spa.Sit.Snapshot.Obsolete.Version1_Alcyone.Entity.SiteCollection
{
    internal class SPGroupMembership
    {
        private readonly int _principalId;
        private readonly int _spGroupId;

        public SPGroupMembership(int principalId, int spGroupId)
        {
            _principalId = principalId;
            _spGroupId = spGroupId;
        }

        public int PrincipalId { get { return _principalId; } }
        public int SpGroupId { get { return _spGroupId; } }

        public static string ConvertToCsv(SPGroupMembership value)
        {
            return CsvHelper.Join(value.PrincipalId.ToString(), value.SpGroupId.ToString());
        }

        public static SPGroupMembership ConvertFromCsv(string value)
        {
            // _principalId, _spGroupId
            var values = CsvHelper.Split(value, 2);
            // Both fields parse as plain ints, so swapping the two indices would silently exchange
            // the principal and group ids instead of failing.
            return new SPGroupMembership(int.Parse(values[0]), int.Parse(values[1]));
        }
    }
}
