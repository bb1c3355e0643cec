/*
 * Immutable permission level of id, name and permission flags, with conversion to and from a
 * three-column CSV row whose columns follow the Header order.
 */
namespace Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version2_Altais.Entity.Common
{
    using System.Text;
    using Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version2_Altais.Entity.Enums;
    using Ellavan.Spa.Common;
    
    internal class Level
    {
        private static readonly string _header = CsvHelper.Join(nameof(Id), nameof(Name), nameof(Permissions));

        private readonly int _id;
        private readonly string _name;
        private readonly Permissions _permissions;

        public Level(int id, string name, Permissions permissions)
        {
            this._id = id;
            this._name = name;
            this._permissions = permissions;
        }

        public int Id { get { return this._id; } }
        public string Name { get { return this._name; } }
        public Permissions Permissions { get { return this._permissions; } }

        /// <summary>
        /// Lists each property as "Name: value" pairs and leaves a trailing ", " after the last
        /// one.
        /// </summary>
        public override string ToString()
        {
            return new StringBuilder(nameof(Id)).Append(": ").Append(this._id)
                    .Append(", ").Append(nameof(Name)).Append(": ").Append(this._name)
                    .Append(", ").Append(nameof(Permissions)).Append(": ").Append(this._permissions)
                    .Append(", ").ToString();
        }

        public static string ConvertToCsv(Level obj)
        {
            var result = string.Empty;
            {
                var temp = new string[3];
                temp[0] = obj.Id.ToString();
                temp[1] = obj.Name;
                // Permissions is written as its unsigned 64-bit number, so a combination of flags
                // becomes one decimal field.
                temp[2] = ((ulong)obj.Permissions).ToString();

                result = CsvHelper.Join(temp);
            }

            return result;
        }

        public static Level ConvertFromCsv(string csvRow)
        {
            var csvTemp = CsvHelper.Split(csvRow, 3);

            var column0 = csvTemp[0];
            var column1 = csvTemp[1];
            var column2 = csvTemp[2];

            // Columns are read in the order ConvertToCsv writes them; the name is taken as is,
            // while the id and permissions are parsed. The number is cast back to Permissions
            // without checking that it matches defined flags.
            var result = new Level(int.Parse(column0), column1, (Permissions)ulong.Parse(column2));

            return result;
        }

        public static string Header { get { return _header; } }
    }
}
