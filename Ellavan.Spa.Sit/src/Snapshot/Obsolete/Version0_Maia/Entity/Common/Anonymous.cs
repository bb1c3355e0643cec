using Ellavan.Spa.Common.Obsolete.Meissa_9_96;
using Ellavan.Spa.Sit.Snapshot.Obsolete.Version0_Maia.Entity.Enums;

namespace Ellavan.Spa.Sit.Snapshot.Obsolete.Version0_Maia.Entity.Common
{
    /// <summary>
    /// Represents anonymous access settings.
    /// </summary>
    internal class Anonymous
    {
        private readonly AnonymousPolicy _policy;
        private readonly Zone _zone;
        private readonly int _webAppId;

        /// <summary>
        /// Initializes instance of <see cref="Anonymous"/>.
        /// </summary>
        /// <param name="policy">Anonymous policy.</param>
        /// <param name="zone">Zone.</param>
        /// <param name="webAppId">Associated WebApplication identifier.</param>
        public Anonymous(AnonymousPolicy policy, Zone zone, int webAppId)
        {
            _policy = policy;
            _zone = zone;
            _webAppId = webAppId;
        }

        /// <summary>
        /// Gets anonymous policy.
        /// </summary>
        public AnonymousPolicy Policy
        {
            get
            {
                return _policy;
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
        /// Converts <see cref="Anonymous"/> to CSV.
        /// </summary>
        /// <param name="anonymous">Anonymous instance.</param>
        /// <returns>CSV string.</returns>
        public static string ConvertToCsv(Anonymous anonymous)
        {
            // The fields are written in the order Policy, Zone, WebAppId, and ConvertFromCsv reads
            // them back by the same positions. The enums are stored as integers.
            return CsvHelper.Join(new[]
            {
                ((int)anonymous.Policy).ToString(),
                ((int)anonymous.Zone).ToString(),
                anonymous.WebAppId.ToString()
            });
        }

        /// <summary>
        /// Converts CSV string to <see cref="Anonymous"/>.
        /// </summary>
        /// <param name="csv">CSV string.</param>
        /// <returns><see cref="Anonymous"/>.</returns>
        public static Anonymous ConvertFromCsv(string csv)
        {
            // Three fields are expected. A bad number makes int.Parse throw, while an undefined
            // enum value is cast without any check.
            string[] records = CsvHelper.Split(csv, 3);

            return new Anonymous(
                (AnonymousPolicy)int.Parse(records[0]),
                (Zone)int.Parse(records[1]),
                int.Parse(records[2]));
        }
    }
}
