/*
 * Records a principal id, a level id and an object id as three integers, and reads or writes that
 * triple as one CSV line in the order principal, level, object.
 */
using Ellavan.Spa.Common.Obsolete.Meissa_9_96;

namespace Ellavan.Spa.Sit.Snapshot.Obsolete.Version1_Alcyone.Entity.SiteCollection
{
    internal class PrincipalPermissions
    {
        private readonly int _principalId;
        private readonly int _levelId;
        private readonly int _spObjectId;

        public PrincipalPermissions(int principalId, int levelId, int spObjectId)
        {
            _principalId = principalId;
            _levelId = levelId;
            _spObjectId = spObjectId;
        }

        public int PrincipalId { get { return _principalId; } }
        public int LevelId { get { return _levelId; } }
        public int SpObjectId { get { return _spObjectId; } }

        public static string ConvertToCsv(PrincipalPermissions value)
        {
            return CsvHelper.Join(value.PrincipalId.ToString(), value.LevelId.ToString(), value.SpObjectId.ToString());
        }

        public static PrincipalPermissions ConvertFromCsv(string value)
        {
            // _principalId, _levelId, _spObjectId
            var values = CsvHelper.Split(value, 3);
            // The ids are read by position only. Nothing here checks that the referenced
            // principal, level or object exists, and malformed text makes int.Parse throw.
            return new PrincipalPermissions(int.Parse(values[0]), int.Parse(values[1]), int.Parse(values[2]));
        }
    }
}
