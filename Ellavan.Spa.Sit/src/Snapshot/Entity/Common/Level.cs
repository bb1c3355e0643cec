/*
 * Describes a permission level by id, name and grant mask, with a readable ToString and a
 * three-field CSV form.
 */
namespace Ellavan.Spa.Sit.Snapshot.Entity.Common
{
    using System;
    using Ellavan.Spa.Common.Obsolete.Meissa_9_96;
    using Ellavan.Spa.Sit.Snapshot.Entity.Enums;

    internal class Level
    {
        private readonly int _id;

        private readonly string _name;

        private readonly Permission _grantMask;

        public Level(int id, string name, Permission grantMask)
        {
            _id = id;
            _name = name;
            _grantMask = grantMask;
        }

        public int Id => _id;

        public string Name => _name;

        public Permission GrantMask => _grantMask;

        public override string ToString()
        {
            // Produces text shaped like {Id: 3, Name: Read, GrantMask: ...}. GrantMask appears
            // through the enum's own formatting rather than as the number the CSV form stores.
            return new System.Text.StringBuilder("{").Append("Id: ").Append(Id).Append(", ").Append("Name: ").Append(Name).Append(", ").Append("GrantMask: ").Append(GrantMask).Append("}").ToString();
        }
        #region Serializers

        public static string ConvertToCsv(Level value)
        {
            // The mask is cast to ulong so all its bits are written as one number; ConvertFromCsv
            // casts it back, keeping combined flags intact.
            string[] values = new[] { value.Id.ToString(), value.Name, ((ulong) value.GrantMask).ToString() };
            return CsvHelper.Join(values);
        }

        public static Level ConvertFromCsv(string line)
        {
            string[] values = CsvHelper.Split(line, 3);
            return new Level(int.Parse(values[0]), values[1], (Permission) ulong.Parse(values[2]));
        }
        #endregion
    }
}
