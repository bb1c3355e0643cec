/*
 * Holds one parent-child link between two principals as a pair of ids, and converts that pair to a
 * two-field CSV line and back.
 */
using Ellavan.Spa.Common.Obsolete.Meissa_9_96;

namespace Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version1_Meissa.Entity.Common
{
    /// <summary>
    /// Class PrincipalMembership.
    /// Contains information about Parent-Child relations between principals.
    /// </summary>
    internal class PrincipalMembership
    {
        private readonly int _parentId;
        private readonly int _childId;

        public PrincipalMembership(int parentId, int childId)
        {
            this._parentId = parentId;
            this._childId = childId;
        }

        public int ParentId
        {
            get
            {
                return this._parentId;
            }
        }

        public int ChildId
        {
            get
            {
                return this._childId;
            }
        }

        public static string ConvertToCsv(PrincipalMembership principalMembership)
        {
            // For example, parent 10 and child 42 are joined as the fields "10" and "42", in that
            // order.
            return CsvHelper.Join(principalMembership.ParentId.ToString(), principalMembership.ChildId.ToString());
        }

        public static PrincipalMembership ConvertFromCsv(string str)
        {
            // Field order must match ConvertToCsv. Non-numeric text makes int.Parse throw
            // FormatException.
            var splitStrings = CsvHelper.Split(str, 2);

            return new PrincipalMembership(
                int.Parse(splitStrings[0]),
                int.Parse(splitStrings[1]));
        }
    }
}
