/*
 * Holds one permission level as an immutable id, name and Permissions value. It converts that
 * level to a three-field CSV line and back. The permissions are written as the enum's unsigned
 * 64-bit number, and the parser casts that number straight back.
 */
using System.Text;
using Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version1_Meissa.Entity.Enums;
using Ellavan.Spa.Common.Obsolete.Meissa_9_96;

namespace Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version1_Meissa.Entity.Common
{
    /// <summary>
    /// Level - contains information about sharepoint permission level.
    /// </summary>
    internal class Level
    {
        private readonly int _id;
        private readonly string _name;
        private readonly Permissions _permissions;

        public Level(int id, string name, Permissions permissions)
        {
            this._id = id;
            this._name = name;
            this._permissions = permissions;
        }

        public int Id
        {
            get
            {
                return this._id;
            }
        }

        public string Name
        {
            get
            {
                return this._name;
            }
        }

        public Permissions Permissions
        {
            get
            {
                return this._permissions;
            }
        }

        /// <summary>
        /// Builds text such as "Level { Id = 5, Name = Read, Permissions = ..., " with the enum's
        /// own text in place of the dots.
        /// </summary>
        public override string ToString()
        {
            return (new StringBuilder("Level { Id")).Append(" = ").Append(this.Id)
                .Append(", ")
                .Append("Name")
                .Append(" = ")
                .Append(this.Name)
                .Append(", ")
                .Append("Permissions")
                .Append(" = ")
                .Append(this.Permissions)
                .Append(", ")
                .ToString();
        }

        public static string ConvertToCsv(Level level)
        {
            // The flags are cast to ulong and written in decimal. For example, (Permissions)3 is
            // written as "3", not as its member names.
            return CsvHelper.Join(level.Id.ToString(), level.Name, ((ulong)level.Permissions).ToString());
        }

        public static Level ConvertFromCsv(string str)
        {
            // Expects exactly the three fields in the order ConvertToCsv writes them. Bad numeric
            // text makes int.Parse or ulong.Parse throw.
            var splitStrings = CsvHelper.Split(str, 3);

            return new Level(
                int.Parse(splitStrings[0]),
                splitStrings[1],
                (Permissions)ulong.Parse(splitStrings[2]));
        }
    }
}
