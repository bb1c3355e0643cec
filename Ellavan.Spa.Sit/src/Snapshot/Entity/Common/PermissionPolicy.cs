/*
 * Represents a named permission policy of a web application: a deny mask and a grant mask plus the
 * IsSCAdmin and IsSCAuditor flags. It converts to a seven-field CSV line and back, with field
 * positions matching in both directions.
 */
namespace Ellavan.Spa.Sit.Snapshot.Entity.Common
{
    using Ellavan.Spa.Common.Obsolete.Meissa_9_96;
    using Ellavan.Spa.Sit.Snapshot.Entity.Enums;

    internal class PermissionPolicy
    {
        private readonly int _id;

        private readonly string _name;

        private readonly Permission _denyMask;

        private readonly Permission _grantMask;

        private readonly int _webAppId;

        private readonly bool _isSCAdmin;

        private readonly bool _isSCAuditor;

        public PermissionPolicy(int id, string name, Permission denyMask, Permission grantMask, int webAppId, bool isSCAdmin, bool isSCAuditor)
        {
            _id = id;
            _name = name;
            _denyMask = denyMask;
            _grantMask = grantMask;
            _webAppId = webAppId;
            _isSCAdmin = isSCAdmin;
            _isSCAuditor = isSCAuditor;
        }

        public int Id => _id;

        public string Name => _name;

        public Permission DenyMask => _denyMask;

        public Permission GrantMask => _grantMask;

        public int WebAppId => _webAppId;

        public bool IsSCAdmin => _isSCAdmin;

        public bool IsSCAuditor => _isSCAuditor;
        #region Serializers

        public static string ConvertToCsv(PermissionPolicy value)
        {
            // Both masks are written as ulong numbers so combined flags survive. The order is Id,
            // Name, DenyMask, GrantMask, WebAppId, IsSCAdmin, IsSCAuditor.
            string[] values = new[] { value.Id.ToString(), value.Name, ((ulong) value.DenyMask).ToString(), ((ulong) value.GrantMask).ToString(), value.WebAppId.ToString(), value.IsSCAdmin.ToString(), value.IsSCAuditor.ToString() };
            return CsvHelper.Join(values);
        }

        public static PermissionPolicy ConvertFromCsv(string line)
        {
            // Swapping the two mask positions here or in ConvertToCsv would silently exchange deny
            // and grant, since both parse as the same type.
            string[] values = CsvHelper.Split(line, 7);
            return new PermissionPolicy(int.Parse(values[0]), values[1], (Permission) ulong.Parse(values[2]), (Permission) ulong.Parse(values[3]), int.Parse(values[4]), bool.Parse(values[5]), bool.Parse(values[6]));
        }
        #endregion
    }
}
