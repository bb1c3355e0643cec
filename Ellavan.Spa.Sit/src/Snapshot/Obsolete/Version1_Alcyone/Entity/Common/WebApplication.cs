/*
 * Holds one web application record in read-only fields and converts it to and from a single
 * six-field CSV line. ConvertToCsv writes the fields in the same order that ConvertFromCsv reads
 * them by index, so the two must change together. The permission value is stored as its unsigned
 * number and the central-admin flag as the text bool.ToString produces.
 */
using Ellavan.Spa.Common.Obsolete.Meissa_9_96;
using Ellavan.Spa.Sit.Snapshot.Obsolete.Version1_Alcyone.Entity.Enums;

namespace Ellavan.Spa.Sit.Snapshot.Obsolete.Version1_Alcyone.Entity.Common
{
    internal class WebApplication
    {
        private readonly int _id;
        private readonly string _name;
        private readonly string _url;
        private readonly bool _isCentralAdmin;
        private readonly Permission _userPermissions;
        private readonly int _managedPrincipalId;

        public WebApplication(int id, string name, string url, bool isCentralAdmin, Permission userPermissions, int managedPrincipalId)
        {
            _id = id;
            _name = name;
            _url = url;
            _isCentralAdmin = isCentralAdmin;
            _userPermissions = userPermissions;
            _managedPrincipalId = managedPrincipalId;
        }

        public int Id { get { return _id; } }
        public string Name { get { return _name; } }
        public string Url { get { return _url; } }
        public bool IsCentralAdmin { get { return _isCentralAdmin; } }
        public Permission UserPermissions { get { return _userPermissions; } }
        public int ManagedPrincipalId { get { return _managedPrincipalId; } }

        public static string ConvertToCsv(WebApplication value)
        {
            // Strings are passed to CsvHelper.Join as they are, with no escaping here. A null
            // value throws NullReferenceException before anything is written.
            return CsvHelper.Join(value.Id.ToString(), value.Name,
                value.Url, value.IsCentralAdmin.ToString(), ((ulong)value.UserPermissions).ToString(), value.ManagedPrincipalId.ToString());
        }

        public static WebApplication ConvertFromCsv(string value)
        {
            // _id, _name, _url, _isCentralAdmin, _userPermissions, _managedPrincipalId
            var values = CsvHelper.Split(value, 6);
            // Each field is parsed strictly: int.Parse, bool.Parse and ulong.Parse throw on
            // malformed text, so one bad line aborts the whole conversion. The cast to Permission
            // does not check the number against defined members, so a stored 5 comes back as 5
            // whatever members that matches.
            return new WebApplication(int.Parse(values[0]), values[1], values[2],
                bool.Parse(values[3]), (Permission)ulong.Parse(values[4]), int.Parse(values[5]));
        }
    }
}
