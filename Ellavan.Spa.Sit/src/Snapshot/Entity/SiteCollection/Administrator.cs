// Current snapshot entity, joined from its Obsolete/Version1_Alcyone copy (same fields and CSV form).
using Ellavan.Spa.Common.Obsolete.Meissa_9_96;

namespace Ellavan.Spa.Sit.Snapshot.Entity.SiteCollection
{
    /// <summary>
    /// A snapshot line holding only the principal id of a site collection administrator.
    /// </summary>
    internal class Administrator
    {
        private readonly int _principalId;

        public Administrator(int principalId)
        {
            _principalId = principalId;
        }

        public int PrincipalId { get { return _principalId; } }

        public static string ConvertToCsv(Administrator value)
        {
            // Even a single field goes through CsvHelper so it is escaped and read back the same
            // way as the wider rows.
            return CsvHelper.Join(value.PrincipalId.ToString());
        }

        public static Administrator ConvertFromCsv(string value)
        {
            // _principalId
            return new Administrator(int.Parse(CsvHelper.Split(value, 1)[0]));
        }
    }
}
