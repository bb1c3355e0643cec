/*
 * Holds a pair of integer ids and turns it into a two-column CSV line and back. Header,
 * ConvertToCsv and ConvertFromCsv all use the order TransitId, then PrincipalId.
 */
using static Ellavan.Spa.Common.CsvHelper;

namespace Ellavan.O365.Spa.Sit.Snapshot.Entity.Common
{
    /// <summary>
    /// Transit entity for many-to-many relation between tenant's principal and SPA principal
    /// </summary>
    public class TransitPrincipal
    {
        private readonly int transitId;

        private readonly int principalId;

        private static readonly string csvHeader;

        static TransitPrincipal()
        {
            csvHeader = Ellavan.Spa.Common.CsvHelper.Join(new string[]
            {
                nameof(TransitId),
                nameof(PrincipalId)
            });
        }

        /// <summary>
        /// There is no validation, so any int, including zero or a negative number, is stored.
        /// </summary>
        public TransitPrincipal(int transitId, int principalId)
        {
            this.transitId = transitId;
            this.principalId = principalId;
        }

        public int TransitId => transitId;

        public int PrincipalId => principalId;

        public static string ConvertToCsv(TransitPrincipal instance)
        {
            string[] args = new string[]
            {
                instance.TransitId.ToString(),
                instance.PrincipalId.ToString()
            };

            return Ellavan.Spa.Common.CsvHelper.Join(args);
        }

        /// <summary>
        /// Expects two fields and parses each with int.Parse, which throws on empty or non-numeric
        /// text. For example, the fields "4" and "17" give TransitId 4 and PrincipalId 17.
        /// </summary>
        public static TransitPrincipal ConvertFromCsv(string csv)
        {
            string[] data = Ellavan.Spa.Common.CsvHelper.Split(csv, 2);
            return new TransitPrincipal(int.Parse(data[0]), int.Parse(data[1]));
        }

        public static string Header => csvHeader;
    }
}
