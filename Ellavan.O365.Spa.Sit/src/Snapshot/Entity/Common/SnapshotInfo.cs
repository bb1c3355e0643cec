/*
 * Holds the CollectMode a snapshot was taken with and stores it as a one-column CSV row holding
 * the enum's integer value.
 */
namespace Ellavan.O365.Spa.Sit.Snapshot.Entity.Common
{
    using System;
    using System.Text;

    using Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums;
    using Ellavan.Spa.Common;

    internal class SnapshotInfo
    {
        #region c'tor
        public SnapshotInfo(CollectMode collectMode)
        {
            this.collectMode = collectMode;
        }
        #endregion

        #region csv serialization support
        private readonly static string HEADER = CsvHelper.Join(new string[] {
            "collectMode"
        });

        /// <summary>
        /// CSV header
        /// </summary>
        public static string Header => HEADER;

        public static string ConvertToCsv(SnapshotInfo item)
        {
            return CsvHelper.Join(new string[] {
                ((int)item.CollectMode).ToString(),
            });
        }

        /// <summary>
        /// Casts the parsed integer to CollectMode without checking that a member with that value
        /// exists. Non-numeric text makes int.Parse throw.
        /// </summary>
        public static SnapshotInfo ConvertFromCsv (string csv)
        {
            string[] v = CsvHelper.Split(csv, 1);
            return new SnapshotInfo(
                (CollectMode)int.Parse(v[0])
            );
        }
        #endregion

        #region members
        private readonly CollectMode collectMode;
        #endregion

        #region properties
        public CollectMode CollectMode => collectMode;
        #endregion

        #region overrides
        /// <summary>
        /// Produces text such as collectMode:"X", with a trailing comma. It shows the enum's member
        /// name, not the integer used in the CSV.
        /// </summary>
        public override string ToString()
        {
            return new StringBuilder("collectMode")
                .Append(":\"").Append(collectMode).Append("\",")
                .ToString();
        }
        #endregion
    }
}
