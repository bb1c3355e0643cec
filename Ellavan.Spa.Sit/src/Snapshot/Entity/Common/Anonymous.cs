/*
 * Records the anonymous access policy and allowed state for one zone of a web application, and
 * serializes it as a four-field CSV line.
 */
namespace Ellavan.Spa.Sit.Snapshot.Entity.Common
{
    using Ellavan.Spa.Common.Obsolete.Meissa_9_96;
    using Ellavan.Spa.Sit.Snapshot.Entity.Enums;

    internal class Anonymous
    {
        private readonly AnonymousPolicy _policy;

        private readonly Zone _zone;

        private readonly AnonymousAllowedState _isAnonymousAllowed;

        private readonly int _webAppId;

        public Anonymous(AnonymousPolicy policy, Zone zone, AnonymousAllowedState isAnonymousAllowed, int webAppId)
        {
            _policy = policy;
            _zone = zone;
            _isAnonymousAllowed = isAnonymousAllowed;
            _webAppId = webAppId;
        }

        public AnonymousPolicy Policy => _policy;

        public Zone Zone => _zone;

        public AnonymousAllowedState IsAnonymousAllowed => _isAnonymousAllowed;

        public int WebAppId => _webAppId;
        
        #region Serializers

        public static string ConvertToCsv(Anonymous value)
        {
            // All three enums are written as integers, so renumbering their members changes how
            // stored lines are read back.
            string[] values = new[] { ((int) value.Policy).ToString(), ((int) value.Zone).ToString(), ((int) value.IsAnonymousAllowed).ToString(), value.WebAppId.ToString() };
            return CsvHelper.Join(values);
        }

        public static Anonymous ConvertFromCsv(string line)
        {
            // Fields are read by position as Policy, Zone, IsAnonymousAllowed, WebAppId, matching
            // ConvertToCsv. An out-of-range number still casts to the enum without error.
            string[] values = CsvHelper.Split(line, 4);
            return new Anonymous((AnonymousPolicy) int.Parse(values[0]), (Zone) int.Parse(values[1]), (AnonymousAllowedState) int.Parse(values[2]), int.Parse(values[3]));
        }
        #endregion
    }
}
