/*
 * Links a child principal id to a parent principal id, one membership per instance, stored as a
 * two-field CSV line.
 */
namespace Ellavan.Spa.Sit.Snapshot.Entity.Common
{
    using Ellavan.Spa.Common.Obsolete.Meissa_9_96;
    using Ellavan.Spa.Sit.Snapshot.Entity.Enums;

    internal class PrincipalMembership
    {
        private readonly int _childId;

        private readonly int _parentId;

        public PrincipalMembership(int childId, int parentId)
        {
            _childId = childId;
            _parentId = parentId;
        }

        public int ChildId => _childId;

        public int ParentId => _parentId;


        #region Serializers

        public static string ConvertToCsv(PrincipalMembership value)
        {
            // The child comes before the parent, and ConvertFromCsv reads the same order. Swapping
            // either side would invert every stored membership.
            string[] values = new[] { value.ChildId.ToString(), value.ParentId.ToString() };
            return CsvHelper.Join(values);
        }

        public static PrincipalMembership ConvertFromCsv(string line)
        {
            string[] values = CsvHelper.Split(line, 2);
            return new PrincipalMembership(int.Parse(values[0]), int.Parse(values[1]));
        }


        #endregion
    }
}
