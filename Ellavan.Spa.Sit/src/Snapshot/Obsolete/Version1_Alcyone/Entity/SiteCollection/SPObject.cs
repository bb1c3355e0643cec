/*
 * Describes one object: its id, name, url, type, parent id, anonymous policy and whether its
 * permissions are unique. It converts that record to and from a seven-field CSV line. Both enum
 * fields are stored as their numbers rather than their names, and ConvertFromCsv reads each field
 * back at the same index ConvertToCsv writes it.
 */
using Ellavan.Spa.Common.Obsolete.Meissa_9_96;
using Ellavan.Spa.Sit.Snapshot.Obsolete.Version1_Alcyone.Entity.Enums;

namespace Ellavan.Spa.Sit.Snapshot.Obsolete.Version1_Alcyone.Entity.SiteCollection
{
    internal class SPObject
    {
        private readonly int _id;
        private readonly string _name;
        private readonly string _url;
        private readonly ObjectType _type;
        private readonly int _parentId;
        private readonly Permission _anonymousPolicy;
        private readonly bool _hasUniquePermissions;

        public SPObject(int id, string name, string url, ObjectType type,
            int parentId, Permission anonymousPolicy, bool hasUniquePermissions)
        {
            _id = id;
            _name = name;
            _url = url;
            _type = type;
            _parentId = parentId;
            _anonymousPolicy = anonymousPolicy;
            _hasUniquePermissions = hasUniquePermissions;
        }

        public int Id { get { return _id; } }
        public string Name { get { return _name; } }
        public string Url { get { return _url; } }
        public ObjectType Type { get { return _type; } }
        public int ParentId { get { return _parentId; } }
        public Permission AnonymousPolicy { get { return _anonymousPolicy; } }
        public bool HasUniquePermissions { get { return _hasUniquePermissions; } }

        public static string ConvertToCsv(SPObject value)
        {
            // The type is written as its int value and the anonymous policy as its ulong value.
            // Renaming enum members leaves stored lines valid, but renumbering them changes what
            // old lines mean.
            return CsvHelper.Join(value.Id.ToString(), value.Name,
                value.Url, ((int)value.Type).ToString(), value.ParentId.ToString(), ((ulong)value.AnonymousPolicy).ToString(), value.HasUniquePermissions.ToString());
        }

        public static SPObject ConvertFromCsv(string value)
        {
            // _id, _name, _url, _type, _parentId, _anonymousPolicy, _hasUniquePermissions
            var values = CsvHelper.Split(value, 7);
            // Enum values are cast back from numbers without validation. The last field must be
            // text that bool.Parse accepts, and any parse failure throws, aborting the whole line.
            return new SPObject(int.Parse(values[0]), values[1], values[2],
                (ObjectType)int.Parse(values[3]), int.Parse(values[4]), (Permission)ulong.Parse(values[5]), bool.Parse(values[6]));
        }
    }
}
