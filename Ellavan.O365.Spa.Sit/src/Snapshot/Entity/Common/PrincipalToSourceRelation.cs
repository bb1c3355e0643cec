/*
 * Records that a principal is linked to a source of a given PrincipalSourceType, as an immutable
 * triple that round-trips through a three-column CSV row. ConvertToCsv writes the enum as its
 * integer value and ConvertFromCsv casts the parsed integer back. Stored rows therefore depend on
 * the numeric values of PrincipalSourceType, not on its member names.
 */
namespace Ellavan.O365.Spa.Sit.Snapshot.Entity.Common
{
    using Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums;
    using Ellavan.Spa.Common;

    internal class PrincipalToSourceRelation
    {
        #region c'tor
        public PrincipalToSourceRelation(int principalId, int sourceId, PrincipalSourceType sourceType)
        {
            this.principalId = principalId;
            this.sourceId = sourceId;
            this.sourceType = sourceType;
        }
        #endregion

        #region csv serialization support
        private readonly static string HEADER = CsvHelper.Join(new string[] {
            "principalId", "sourceId", "sourceType"
        });

        /// <summary>
        /// CSV header
        /// </summary>
        public static string Header => HEADER;
        public static string ConvertToCsv(PrincipalToSourceRelation item)
        {
            return CsvHelper.Join(new string[] {
                item.PrincipalId.ToString(),
                item.SourceId.ToString(),
                ((int)item.SourceType).ToString()
            });
        }
        /// <summary>
        /// The cast to PrincipalSourceType accepts any int, even one with no named member. Only a
        /// non-numeric field makes int.Parse throw.
        /// </summary>
        public static PrincipalToSourceRelation ConvertFromCsv(string csv)
        {
            string[] v = CsvHelper.Split(csv, 3);
            return new PrincipalToSourceRelation(
                int.Parse(v[0]),
                int.Parse(v[1]),
                (PrincipalSourceType)int.Parse(v[2])
            );
        }
        #endregion

        #region members
        private readonly int principalId;
        private readonly int sourceId;
        private readonly PrincipalSourceType sourceType;
        #endregion

        #region properties
        public int PrincipalId => principalId;
        public int SourceId => sourceId;
        public PrincipalSourceType SourceType => sourceType;
        #endregion
    }
}
