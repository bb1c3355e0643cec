/*
 * Holds a single site-collection count and converts it to and from a one-column CSV row whose
 * column name is given by Header.
 */
using Ellavan.Spa.Common;

namespace Ellavan.O365.Spa.Sit.Snapshot.Entity.Common
{
    class CommonMetrics
    {
        public CommonMetrics(int siteCollectionsCount)
        {
            m_siteCollectionsCount = siteCollectionsCount;
        }

        public int SiteCollectionsCount { get { return m_siteCollectionsCount; } }

        public static string ConvertToCsv(CommonMetrics commonMetrics)
        {
            return CsvHelper.Join(new string[]
            {
                commonMetrics.SiteCollectionsCount.ToString()
            });
        }

        public static CommonMetrics ConvertFromCsv(string csv)
        {
            // The row must hold exactly the one value written by ConvertToCsv, and a non-numeric
            // value makes int.Parse throw a FormatException.
            string[] values = CsvHelper.Split(csv, 1);
            return new CommonMetrics
            (
                int.Parse(values[0])
            );
        }

        public static string Header { get { return m_header; } }

        private static readonly string m_header = CsvHelper.Join(new string[]{"SiteCollectionsCount"});

        private readonly int m_siteCollectionsCount;
    }
}
