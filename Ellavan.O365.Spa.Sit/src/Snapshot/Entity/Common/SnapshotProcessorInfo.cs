/*
 * Names a snapshot processor and its type as two strings and converts them to and from a
 * two-column CSV row. Unlike the other entity classes here, it is public. Neither field is parsed,
 * so ConvertFromCsv takes v[0] and v[1] as they are.
 */
namespace Ellavan.O365.Spa.Sit.Snapshot.Entity.Common
{
    using System;
    using System.Text;

    using Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums;
    using Ellavan.Spa.Common;

    public class SnapshotProcessorInfo
    {
        #region c'tor
        public SnapshotProcessorInfo(string name, string type)
        {
            this.name = name;
            this.type = type;
        }
        #endregion

        #region csv serialization support
        private readonly static string HEADER = CsvHelper.Join(new string[] {
            "name", "type"
        });

        /// <summary>
        /// CSV header
        /// </summary>
        public static string Header => HEADER;

        /// <summary>
        /// Passes Name and Type to CsvHelper.Join unchanged, so any handling of nulls or separators
        /// inside them is left to CsvHelper.
        /// </summary>
        public static string ConvertToCsv(SnapshotProcessorInfo target)
        {
            return CsvHelper.Join(new string[] {
                target.Name,
                target.Type
            });
        }

        public static SnapshotProcessorInfo ConvertFromCsv(string csv)
        {
            string[] v = CsvHelper.Split(csv, 2);
            return new SnapshotProcessorInfo(
                v[0],
                v[1]
            );
        }
        #endregion

        #region members
        private readonly string name;
        private readonly string type;
        #endregion

        #region properties
        public string Name => name;
        public string Type => type;
        #endregion

        #region overrides
        /// <summary>
        /// Yields name:"a",type:"b", for name a and type b, with each value followed by a comma.
        /// </summary>
        public override string ToString()
        {
            return new StringBuilder("name")
                .Append(":\"").Append(name).Append("\",")
                .Append("type").Append(":\"").Append(type).Append("\",")
                .ToString();
        }
        #endregion
    }
}
