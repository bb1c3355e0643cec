/*
 * Holds one snapshot-wide count, the number of site collections, and converts it to and from a
 * one-column CSV row whose header is the property name.
 */
namespace Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version2_Altais.Entity.Common
{
    using Ellavan.Spa.Common;
    
    internal class CommonMetrics
    {
        private static readonly string _header = CsvHelper.Join(nameof(SiteCollectionsCount));

        private readonly int _siteCollectionsCount;

        public CommonMetrics(int siteCollectionsCount)
        {
            _siteCollectionsCount = siteCollectionsCount;
        }

        public int SiteCollectionsCount { get { return _siteCollectionsCount; } }

        public static string ConvertToCsv(CommonMetrics obj)
        {
            var result = string.Empty;
            {
                var temp = new string[1];
                // A count of 12 becomes the single field "12"; with one column the joined row is
                // just that field.
                temp[0] = obj.SiteCollectionsCount.ToString();

                result = CsvHelper.Join(temp);
            }

            return result;
        }

        public static CommonMetrics ConvertFromCsv(string csvRow)
        {
            var csvT = csvRow;

            // Split is asked for exactly one column, and int.Parse throws on an empty or
            // non-numeric field.
            var column0 = CsvHelper.Split(csvT, 1)[0];

            var result = new CommonMetrics(int.Parse(column0));

            return result;
        }

        public static string Header { get { return _header; } }
    }
}
