/*
 * Holds a principal's id, name, Sid and type, and reads and writes it as a four-field CSV line.
 */
namespace Ellavan.Spa.Sit.Snapshot.Entity.Common
{
    using Ellavan.Spa.Common.Obsolete.Meissa_9_96;
    using Ellavan.Spa.Sit.Snapshot.Entity.Enums;

    internal class Principal
    {
        private readonly int _id;

        private readonly string _name;

        private readonly string _sid;

        private readonly PrincipalType _type;

        public Principal(int id, string name, string sid, PrincipalType type)
        {
            _id = id;
            _name = name;
            _sid = sid;
            _type = type;
        }

        public int Id => _id;

        public string Name => _name;

        public string Sid => _sid;

        public PrincipalType Type => _type;

        #region Serializers

        public static string ConvertToCsv(Principal value)
        {
            // Name and Sid are passed to CsvHelper.Join unchanged, while Type is stored as its
            // integer value.
            string[] values = new[] { value.Id.ToString(), value.Name, value.Sid, ((int) value.Type).ToString() };
            return CsvHelper.Join(values);
        }

        public static Principal ConvertFromCsv(string line)
        {
            string[] values = CsvHelper.Split(line, 4);
            // Id and Type go through int.Parse, which throws on non-numeric text, while Name and
            // Sid are taken as they are.
            return new Principal(int.Parse(values[0]), values[1], values[2], (PrincipalType) int.Parse(values[3]));
        }


        #endregion
    }
}
