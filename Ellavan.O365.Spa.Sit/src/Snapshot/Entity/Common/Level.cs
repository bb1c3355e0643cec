/*
 * Holds an immutable permission level (id, name and permission set) and converts it to and from a
 * three-column CSV row in the column order of Header.
 */
using System;
using System.Text;

using Ellavan.O365.Spa.Sit.Snapshot.Entity;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums;

using Ellavan.Spa.Common;

namespace Ellavan.O365.Spa.Sit.Snapshot.Entity.Common
{
    class Level
    {
        public Level(int id, string name, Permissions permissions)
        {
            m_id          = id;
            m_name        = name;
            m_permissions = permissions;
        }

        public int Id { get { return m_id; } }
        public string Name { get { return m_name; } }
        public Permissions Permissions { get { return m_permissions; } }

        public override string ToString()
        {
            // Builds a labelled dump rather than a CSV row: each label is followed by a newline,
            // then its value and a delimiter. For example, Id 3 gives "Id", a newline, "3" and a
            // delimiter, and the output ends with a trailing delimiter.
            return new StringBuilder("Id")
                        .Append(Environment.NewLine)
                        .Append(Id).Append(CsvHelper.m_delimiter)
                        .Append("Name").Append(Environment.NewLine)
                        .Append(Name).Append(CsvHelper.m_delimiter)
                        .Append("Permissions").Append(Environment.NewLine)
                        .Append(Permissions).Append(CsvHelper.m_delimiter)
                        .ToString();
        }

        public static string ConvertToCsv(Level level)
        {
            return CsvHelper.Join(new string[]
            {
                level.Id.ToString(),
                level.Name,
                ((ulong)level.Permissions).ToString()
            });
        }

        public static Level ConvertFromCsv(string csv)
        {
            // Expects exactly three fields in the order Id, Name, Permissions. A non-numeric Id or
            // Permissions value makes the matching Parse call throw.
            string[] values = CsvHelper.Split(csv, 3);
            return new Level
            (
                int.Parse(values[0]),
                values[1],
                (Permissions)ulong.Parse(values[2])
            );
        }

        public static string Header { get { return m_header; } }

        private static readonly string m_header = CsvHelper.Join(new string[]{"Id", "Name", "Permissions"});

        private readonly int m_id;
        private readonly string m_name;
        private readonly Permissions m_permissions;
    }
}
