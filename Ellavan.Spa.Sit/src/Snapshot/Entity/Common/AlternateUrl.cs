/*
 * Holds one alternate URL record with its zone, type and owning web application id, and converts
 * it to and from a five-field CSV line.
 */
namespace Ellavan.Spa.Sit.Snapshot.Entity.Common
{
    using Ellavan.Spa.Common.Obsolete.Meissa_9_96;
    using Ellavan.Spa.Sit.Snapshot.Entity.Enums;

    internal class AlternateUrl
    {
        private readonly int _id;

        private readonly string _url;

        private readonly Zone _zone;

        private readonly int _webAppId;

        private readonly AlternateUrlType _type;

        public AlternateUrl(int id, string url, Zone zone, int webAppId, AlternateUrlType type)
        {
            _id = id;
            _url = url;
            _zone = zone;
            _webAppId = webAppId;
            _type = type;
        }

        public int Id => _id;

        public string Url => _url;

        public Zone Zone => _zone;

        public int WebAppId => _webAppId;

        public AlternateUrlType Type => _type;

        #region Serializers

        public static string ConvertToCsv(AlternateUrl value)
        {
            // Fields are written as Id, Url, Zone, WebAppId, Type, with both enums as integers.
            // ConvertFromCsv reads the same positions, so the two methods must change together.
            string[] values = new[] { value.Id.ToString(), value.Url, ((int) value.Zone).ToString(), value.WebAppId.ToString(), ((int) value.Type).ToString() };
            return CsvHelper.Join(values);
        }

        public static AlternateUrl ConvertFromCsv(string line)
        {
            // int.Parse throws on non-numeric text, but casting a number to Zone or
            // AlternateUrlType succeeds even when no member has that value.
            string[] values = CsvHelper.Split(line, 5);
            return new AlternateUrl(int.Parse(values[0]), values[1], (Zone) int.Parse(values[2]), int.Parse(values[3]), (AlternateUrlType) int.Parse(values[4]));
        }
        #endregion
    }
}
