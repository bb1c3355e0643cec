/*
 * Wraps a single site collection count and stores it as a one-field CSV line.
 */
namespace Ellavan.Spa.Sit.Snapshot.Entity.Common
{
    using Ellavan.Spa.Common.Obsolete.Meissa_9_96;

    internal class CommonMetrics
    {
        private readonly int _siteCollectionsCount;

        public CommonMetrics(int siteCollectionsCount)
        {
            _siteCollectionsCount = siteCollectionsCount;
        }

        public int SiteCollectionsCount => _siteCollectionsCount;

        #region Serializers
        public static string ConvertToCsv(CommonMetrics value)
        {
            string[] values = new[] { value.SiteCollectionsCount.ToString() };
            return CsvHelper.Join(values);
        }

        public static CommonMetrics ConvertFromCsv(string line)
        {
            string data = line;
            // Split is asked for exactly one field, and only that field is parsed; non-numeric
            // text makes int.Parse throw.
            return new CommonMetrics(int.Parse(CsvHelper.Split(data, 1)[0]));
        }
        #endregion
    }
}
