/*
 * Holds one parent-to-child link between two principals, identified by integer ids, and converts
 * it to and from a two-column CSV row whose column order matches Header.
 */
namespace Ellavan.O365.Spa.Sit.Snapshot.Entity.Common
{
    using System;

    using Ellavan.Spa.Common;

    internal class PrincipalMembership

    {
        #region c'tor
        public PrincipalMembership(int parentId, int childId)
        {
            this.parentId = parentId;
            this.childId = childId;
        }
        #endregion

        #region csv serialization support
        private readonly static string HEADER = CsvHelper.Join(new string[] {
            "parentId", "childId",
        });

        /// <summary>
        /// CSV header
        /// </summary>
        public static string Header => HEADER;
        /// <summary>
        /// Writes ParentId, then ChildId. ConvertFromCsv reads the same positions, so the order
        /// here, in HEADER and in v[] must stay aligned.
        /// </summary>
        public static string ConvertToCsv(PrincipalMembership item)
        {
            return CsvHelper.Join(new string[] {
                item.ParentId.ToString(), item.ChildId.ToString()
            });
        }
        /// <summary>
        /// int.Parse throws FormatException on a non-numeric field, so a malformed row fails here
        /// instead of producing a partial object.
        /// </summary>
        public static PrincipalMembership ConvertFromCsv(string csv)
        {
            string[] v = CsvHelper.Split(csv, 2);
            return new PrincipalMembership(
                int.Parse(v[0]),
                int.Parse(v[1])
                );
        }
        #endregion

        #region members
        private readonly int parentId;
        private readonly int childId;
        #endregion

        #region properties
        public int ParentId => parentId;
        public int ChildId => childId;
        #endregion

    }
}
