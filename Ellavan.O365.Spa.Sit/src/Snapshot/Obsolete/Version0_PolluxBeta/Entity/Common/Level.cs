/*
 * Record of a permission level (id, name and permission set) that converts to and from a
 * three-field CSV line; ConvertToCsv and ConvertFromCsv must keep the same field order.
 */
using Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version0_PolluxBeta.Entity.Enums;
using System;
using System.Text;
using Ellavan.Spa.Common.Obsolete.Meissa_9_96;

namespace Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version0_PolluxBeta.Entity.Common
{
    internal class Level
    {
        private readonly int _id;
        private readonly string _name;
        private readonly Permissions _permissions;

        public Level(int id, string name, Permissions permissions)
        {
            _id = id;
            _name = name;
            _permissions = permissions;
        }

        public int Id
        {
            get { return _id; }
        }

        public string Name
        {
            get { return _name; }
        }

        public Permissions Permissions
        {
            get { return _permissions; }
        }

        /// <summary>
        /// The builder already holds "Id", so the result reads Id="…", Name="…", Permissions="…",
        /// with Permissions formatted by its own ToString rather than as the number used in CSV.
        /// </summary>
        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder("Id");

            string message = stringBuilder.Append("=\"").Append(Id).Append("\", ")
                .Append("Name=\"").Append(Name).Append("\", ")
                .Append("Permissions=\"").Append(Permissions).Append("\", ")
                .ToString();

            return message;
        }

        /// <summary>
        /// Permissions is written as its unsigned 64-bit value, not its name, so the value is kept
        /// even when it matches no named member.
        /// </summary>
        public static string ConvertToCsv(Level entry)
        {
            string result = CsvHelper.Join(entry.Id.ToString(), entry.Name, ((ulong)entry.Permissions).ToString());
            return result;
        }

        /// <summary>
        /// UInt64.Parse throws on negative or non-numeric permission text, and int.Parse throws a
        /// FormatException on a non-numeric Id.
        /// </summary>
        public static Level ConvertFromCsv(string csvEntry)
        {
            string[] buff = CsvHelper.Split(csvEntry, 3);
            Level result = new Level(int.Parse(buff[0]), buff[1], (Permissions)UInt64.Parse(buff[2]));

            return result;
        }
    }
}
