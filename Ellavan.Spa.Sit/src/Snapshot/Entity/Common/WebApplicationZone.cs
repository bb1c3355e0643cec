// Current snapshot entity, joined from its Obsolete/Version1_Alcyone copy (same fields and CSV form).
using Ellavan.Spa.Common.Obsolete.Meissa_9_96;
using Ellavan.Spa.Sit.Snapshot.Entity.Enums;

namespace Ellavan.Spa.Sit.Snapshot.Entity.Common
{
    /// <summary>
    /// Links one zone to a web application by id; an application with several zones has one row per
    /// zone.
    /// </summary>
    internal class WebApplicationZone
    {
        private readonly int _webAppId;
        private readonly Zone _zone;

        public WebApplicationZone(int webAppId, Zone zone)
        {
            _webAppId = webAppId;
            _zone = zone;
        }

        public int WebAppId { get { return _webAppId; } }
        public Zone Zone { get { return _zone; } }

        public static string ConvertToCsv(WebApplicationZone value)
        {
            // The zone is stored as its integer value, so renumbering the Zone enum would change
            // what old lines mean.
            return CsvHelper.Join(value.WebAppId.ToString(), ((int)value.Zone).ToString());
        }

        public static WebApplicationZone ConvertFromCsv(string value)
        {
            // _webAppId, _zone
            var values = CsvHelper.Split(value, 2);
            return new WebApplicationZone(int.Parse(values[0]), (Zone)int.Parse(values[1]));
        }
    }
}
