/*
 * Represents a principal with an id, name, Sid and PrincipalType, and serializes it as a
 * four-field CSV line through CsvHelper. ConvertFromCsv reads fields from the same positions
 * ConvertToCsv writes them to, so the two must change together.
 */
using System;
using Ellavan.Spa.Common.Obsolete.Meissa_9_96;
using Ellavan.Spa.Sit.Snapshot.Obsolete.Version1_Alcyone.Entity.Enums;

namespace Ellavan.Spa.Sit.Snapshot.Obsolete.Version1_Alcyone.Entity.Common
{
    internal class Principal
    {
        private readonly int _id;
        private readonly string _name;
        private readonly string _sid;
        private readonly PrincipalType _type;

        public int Id => _id;

        public string Name => _name;

        public string Sid => _sid;

        public PrincipalType Type => _type;

        public Principal(int id, string name, string sid, PrincipalType type)
        {
            _id = id;
            _name = name;
            _sid = sid;
            _type = type;
        }

        public static string ConvertToCsv(Principal item)
        {
            // The type is stored as its integer value, not its name.
            string[] items =
            {
                item.Id.ToString(),
                item.Name,
                item.Sid,
                ((int) item.Type).ToString()
            };
            return CsvHelper.Join(items);
        }

        public static Principal ConvertFromCsv(string data)
        {
            // On read, the integer is cast straight back to PrincipalType, so a number that names
            // no member is still accepted by the cast.
            string[] items = CsvHelper.Split(data, 4);
            return new Principal(
                int.Parse(items[0]),
                items[1],
                items[2],
                (PrincipalType) int.Parse(items[3])
            );
        }
    }
}
