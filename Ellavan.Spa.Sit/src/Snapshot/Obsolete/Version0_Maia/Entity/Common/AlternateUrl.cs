using Ellavan.Spa.Common.Obsolete.Meissa_9_96;
using Ellavan.Spa.Sit.Snapshot.Obsolete.Version0_Maia.Entity.Enums;

namespace Ellavan.Spa.Sit.Snapshot.Obsolete.Version0_Maia.Entity.Common
{
    /// <summary>
    /// Represents URL representation in SharePoint farm.
    /// </summary>
    internal class AlternateUrl
    {
        private readonly int _id;
        private readonly string _url;
        private readonly Zone _zone;
        private readonly int _webAppId;
        private readonly AlternateUrlType _type;

        /// <summary>
        /// Initializes instance of <see cref="AlternateUrl"/>.
        /// </summary>
        /// <param name="id">Identifier.</param>
        /// <param name="url">URL.</param>
        /// <param name="zone">Zone.</param>
        /// <param name="webAppId">Associated WebApplication identifier.</param>
        /// <param name="type">AlternateUrlType</param>
        public AlternateUrl(int id, string url, Zone zone, int webAppId, AlternateUrlType type)
        {
            _id = id;
            _url = url;
            _zone = zone;
            _webAppId = webAppId;
            _type = type;
        }

        /// <summary>
        /// Gets identifier.
        /// </summary>
        public int Id
        {
            get
            {
                return _id;
            }
        }

        /// <summary>
        /// Gets URL.
        /// </summary>
        public string Url
        {
            get
            {
                return _url;
            }
        }

        /// <summary>
        /// Gets zone.
        /// </summary>
        public Zone Zone
        {
            get
            {
                return _zone;
            }
        }

        /// <summary>
        /// Gets associated WebApplication identifier.
        /// </summary>
        public int WebAppId
        {
            get
            {
                return _webAppId;
            }
        }

        /// <summary>
        /// Gets AlternateUrlType.
        /// </summary>
        public AlternateUrlType Type
        {
            get
            {
                return _type;
            }
        }

        /// <summary>
        /// Converts <see cref="AlternateUrl"/> to CSV.
        /// </summary>
        /// <param name="alternateUrl">AlternateUrl instance.</param>
        /// <returns>CSV string.</returns>
        public static string ConvertToCsv(AlternateUrl alternateUrl)
        {
            // The field order Id, Url, Zone, WebAppId, Type must match the indexes in
            // ConvertFromCsv. Enums are stored as their integer values, so renaming an enum member
            // keeps old records readable but renumbering one does not.
            return CsvHelper.Join(new[]
            {
                alternateUrl.Id.ToString(),
                alternateUrl.Url,
                ((int)alternateUrl.Zone).ToString(),
                alternateUrl.WebAppId.ToString(),
                ((int)alternateUrl.Type).ToString(),
            });
        }

        /// <summary>
        /// Converts CSV string to <see cref="AlternateUrl"/>.
        /// </summary>
        /// <param name="csv">CSV string.</param>
        /// <returns>AlternateUrl instance.</returns>
        public static AlternateUrl ConvertFromCsv(string csv)
        {
            // Five fields are expected. int.Parse throws on a malformed number, but casting an
            // unknown integer to Zone or AlternateUrlType does not throw, and the value goes
            // through unchecked.
            string[] values = CsvHelper.Split(csv, 5);
            // The ids are parsed using the current culture, the same one ToString used when the
            // record was written.
            return new AlternateUrl(
                int.Parse(values[0]),
                values[1],
                (Zone)int.Parse(values[2]),
                int.Parse(values[3]),
                (AlternateUrlType)int.Parse(values[4]));
        }
    }
}
