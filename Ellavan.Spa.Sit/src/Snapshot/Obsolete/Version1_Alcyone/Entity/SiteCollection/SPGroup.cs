/*
 * Pairs a group id with its name and converts the pair to and from a two-field CSV line.
 */
using Ellavan.Spa.Common.Obsolete.Meissa_9_96;

namespace Ellavan.Spa.Sit.Snapshot.Obsolete.Version1_Alcyone.Entity.SiteCollection
{
    internal class SPGroup
    {
        private readonly int _id;
        private readonly string _name;

        public SPGroup(int id, string name)
        {
            _id = id;
            _name = name;
        }

        public int Id { get { return _id; } }
        public string Name { get { return _name; } }

        public static string ConvertToCsv(SPGroup value)
        {
            // The name is handed to CsvHelper.Join unchanged. Whether a comma or quote inside it
            // survives the round trip depends on how Join and Split treat it.
            return CsvHelper.Join(value.Id.ToString(), value.Name);
        }

        public static SPGroup ConvertFromCsv(string value)
        {
            // _id, _name
            var values = CsvHelper.Split(value, 2);
            return new SPGroup(int.Parse(values[0]), values[1]);
        }
    }
}
