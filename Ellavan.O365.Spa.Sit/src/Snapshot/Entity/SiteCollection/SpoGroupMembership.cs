/*
 * Pairs a group id with a member principal id and converts the pair to and from a two-column CSV
 * row, with the group first.
 */
using Ellavan.Spa.Common;

namespace Ellavan.O365.Spa.Sit.Snapshot.Entity.SiteCollection
{
    class SpoGroupMembership
    {
        readonly int _groupId; // {GroupId}
        /// <summary>
        /// The column tag is {Id}, as in SharingLinkMembership, rather than a name matching
        /// PrincipalId.
        /// </summary>
        readonly int _principalId; // {Id}

        public SpoGroupMembership(
            int groupId, 
            int principalId)
        {
            _groupId = groupId;
            _principalId = principalId;
        }

        static readonly string _header =
            CsvHelper.Join(new[] { @"{GroupId}", @"{Id}" });

        public int GroupId
        {
            get
            {
                return _groupId;
            }
        }

        public int PrincipalId
        {
            get
            {
                return _principalId;
            }
        }

        /// <summary>
        /// Writes GroupId, then PrincipalId, as integers. A null target throws
        /// NullReferenceException.
        /// </summary>
        public static string ConvertToCsv(SpoGroupMembership target)
        {
            int itemInt;
            string[] csvFields = new string[2];
            csvFields[0] = (itemInt = target.GroupId).ToString();
            csvFields[1] = (itemInt = target.PrincipalId).ToString();            

            return CsvHelper.Join(csvFields);
        }

        /// <summary>
        /// Parses by position only. A non-numeric or out-of-range field throws, but a row with the
        /// two ids swapped parses without error into a pair with the ids reversed.
        /// </summary>
        public static SpoGroupMembership ConvertFromCsv(string csv)
        {
            var csvFields = CsvHelper.Split(csv, 2);
            int groupId = int.Parse(csvFields[0]);
            int principalId = int.Parse(csvFields[1]);            

            return new SpoGroupMembership(groupId, principalId);
        }

        public static string Header
        {
            get { return _header; }
        }
    }
}
