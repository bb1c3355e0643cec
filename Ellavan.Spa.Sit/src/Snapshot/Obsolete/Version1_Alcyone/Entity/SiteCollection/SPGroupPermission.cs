/*
 * Records a group id, a level id and an object id, and converts the three to and from one CSV line
 * in the order group, level, object.
 */
using Ellavan.Spa.Common.Obsolete.Meissa_9_96;

namespace Ellavan.Spa.Sit.Snapshot.Obsolete.Version1_Alcyone.Entity.SiteCollection
{
    internal class SPGroupPermission
    {
        private readonly int _spGroupId;
        private readonly int _spLevelId;
        private readonly int _spObjectId;

        public SPGroupPermission(int spGroupId, int spLevelId, int spObjectId)
        {
            _spGroupId = spGroupId;
            _spLevelId = spLevelId;
            _spObjectId = spObjectId;
        }

        public int SpGroupId { get { return _spGroupId; } }
        public int SpLevelId { get { return _spLevelId; } }
        public int SpObjectId { get { return _spObjectId; } }

        public static string ConvertToCsv(SPGroupPermission value)
        {
            return CsvHelper.Join(value.SpGroupId.ToString(), value.SpLevelId.ToString(), value.SpObjectId.ToString());
        }

        public static SPGroupPermission ConvertFromCsv(string value)
        {
            // _spGroupId, _spLevelId, _spObjectId
            var values = CsvHelper.Split(value, 3);
            // The three values are read strictly by position with int.Parse, so this order must
            // stay in step with ConvertToCsv. An empty or non-numeric field throws instead of
            // defaulting to zero.
            return new SPGroupPermission(int.Parse(values[0]), int.Parse(values[1]), int.Parse(values[2]));
        }
    }
}
