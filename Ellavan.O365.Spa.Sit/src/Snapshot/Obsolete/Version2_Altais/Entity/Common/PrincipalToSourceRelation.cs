/*
 * Links a principal id to the id and kind of source it came from, and converts the link to and
 * from a three-column CSV row in Header order.
 */
namespace Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version2_Altais.Entity.Common
{
    using Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version2_Altais.Entity.Enums;
    using Ellavan.Spa.Common;
    
    internal class PrincipalToSourceRelation
    {
        /// <summary>
        /// The third column is named after the SourceType property, not the field behind it, so the
        /// header reads SourceType.
        /// </summary>
        private static readonly string _header = CsvHelper.Join(nameof(PrincipalId), nameof(SourceId), nameof(SourceType));

        private readonly int _principalId;
        private readonly int _sourceId;
        private readonly PrincipalSourceType _principalSource;

        public PrincipalToSourceRelation(int principalId, int sourceId, PrincipalSourceType principalSource)
        {
            this._principalId = principalId;
            this._sourceId = sourceId;
            this._principalSource = principalSource;
        }

        public int PrincipalId { get { return this._principalId; } }
        public int SourceId { get { return this._sourceId; } }
        public PrincipalSourceType SourceType { get { return this._principalSource; } }

        public static string ConvertToCsv(PrincipalToSourceRelation obj)
        {
            var result = string.Empty;
            {
                var temp = new string[3];
                temp[0] = obj.PrincipalId.ToString();
                temp[1] = obj.SourceId.ToString();
                // The source kind is stored as its int value, so a row like "5,7,1" means
                // principal 5, source 7, and the PrincipalSourceType whose value is 1.
                temp[2] = ((int)obj.SourceType).ToString();

                result = CsvHelper.Join(temp);
            }

            return result;
        }

        public static PrincipalToSourceRelation ConvertFromCsv(string csvRow)
        {
            var csvTemp = CsvHelper.Split(csvRow, 3);

            var column0 = csvTemp[0];
            var column1 = csvTemp[1];
            var column2 = csvTemp[2];

            // Columns are parsed in the order they are written, and the third is cast back to
            // PrincipalSourceType without checking that the value is defined.
            var result = new PrincipalToSourceRelation(int.Parse(column0), int.Parse(column1), (PrincipalSourceType)int.Parse(column2));

            return result;
        }

        public static string Header { get { return _header; } }
    }
}
