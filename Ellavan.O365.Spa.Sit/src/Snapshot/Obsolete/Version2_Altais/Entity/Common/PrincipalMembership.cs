/*
 * Records that one principal, the child, is a member of another, the parent, and converts the pair
 * to and from a two-column CSV row.
 */
namespace Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version2_Altais.Entity.Common
{
    using Ellavan.Spa.Common;
    
    internal class PrincipalMembership
    {
        private static readonly string _header = CsvHelper.Join(nameof(ParentId), nameof(ChildId));
        
        /// <summary>
        /// Both ids are stored as given; the class does not look them up or compare them.
        /// </summary>
        private readonly int _parentId;
        private readonly int _childId;

        public PrincipalMembership(int parentId, int childId)
        {
            this._parentId = parentId;
            this._childId  = childId;
        }

        public int ParentId { get { return this._parentId; } }
        public int ChildId { get { return this._childId; } }

        public static string ConvertToCsv(PrincipalMembership obj)
        {
            var result = string.Empty;
            {
                var temp = new string[2];
                temp[0] = obj.ParentId.ToString();
                temp[1] = obj.ChildId.ToString();

                result = CsvHelper.Join(temp);
            }

            return result;
        }

        public static PrincipalMembership ConvertFromCsv(string csvRow)
        {
            var csvTemp = CsvHelper.Split(csvRow, 2);

            var column0 = csvTemp[0];
            var column1 = csvTemp[1];

            // Parent comes from the first column and child from the second, matching ConvertToCsv;
            // either column failing int.Parse throws.
            var result = new PrincipalMembership(int.Parse(column0), int.Parse(column1));

            return result;
        }

        public static string Header { get { return _header; } }
    }
}
