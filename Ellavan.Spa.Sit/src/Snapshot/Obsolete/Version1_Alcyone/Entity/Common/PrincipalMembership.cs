/*
 * Links a child principal id to a parent principal id and converts the pair to and from a
 * two-field CSV line through CsvHelper, with the child first and the parent second.
 */
using System;
using Ellavan.Spa.Common.Obsolete.Meissa_9_96;

namespace Ellavan.Spa.Sit.Snapshot.Obsolete.Version1_Alcyone.Entity.Common
{
    internal class PrincipalMembership
    {
        private readonly int _childId;
        private readonly int _parentId;

        public int ChildId => _childId;

        public int ParentId => _parentId;

        public PrincipalMembership(int childId, int parentId)
        {
            _childId = childId;
            _parentId = parentId;
        }

        public static string ConvertToCsv(PrincipalMembership item)
        {
            string[] items = {item.ChildId.ToString(), item.ParentId.ToString()};
            return CsvHelper.Join(items);
        }

        public static PrincipalMembership ConvertFromCsv(string data)
        {
            // Field order must match ConvertToCsv: index 0 is the child id and index 1 the parent
            // id, and swapping them would invert the relation.
            string[] items = CsvHelper.Split(data, 2);
            return new PrincipalMembership(
                int.Parse(items[0]),
                int.Parse(items[1])
            );
        }
    }
}
