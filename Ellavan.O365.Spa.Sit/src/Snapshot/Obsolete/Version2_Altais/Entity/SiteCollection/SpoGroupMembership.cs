/*
 * Holds one immutable pairing of a group id with a principal id and converts it to and from a
 * two-column CSV line in the order given by Header.
 */
using System;

namespace Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version2_Altais.Entity.SiteCollection
{
    internal class SpoGroupMembership
    {
        private readonly int groupId;
        private readonly int principalId;

        public SpoGroupMembership(int groupId, int principalId)
        {
            this.groupId = groupId;
            this.principalId = principalId;
        }

        static readonly string header = Ellavan.Spa.Common.CsvHelper.Join("GroupId", "PrincipalId");
        
        public int GroupId => this.groupId;

        public int PrincipalId => this.principalId;

        public static string ConvertToCsv(SpoGroupMembership membership)
        {
            return Ellavan.Spa.Common.CsvHelper.Join(membership.GroupId.ToString(), membership.PrincipalId.ToString());
        }

        public static SpoGroupMembership ConvertFromCsv(string text)
        {
            // Both columns must be integers; int.Parse throws FormatException otherwise, for
            // example on an empty column.
            var items = Ellavan.Spa.Common.CsvHelper.Split(text, 2);
            return new SpoGroupMembership(int.Parse(items[0]), int.Parse(items[1]));
        }

        public static string Header => header;
    }
}
