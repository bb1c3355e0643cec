/*
 * Holds one permission policy record (id, name, deny and grant masks, WebAppId, and the IsSCAdmin
 * and IsSCAuditor flags) and converts it to and from a single CSV line through CsvHelper.
 * ConvertToCsv writes the seven fields in a fixed order and ConvertFromCsv reads them back by
 * position, so both methods must keep the same order and count.
 */
using System;
using Ellavan.Spa.Common.Obsolete.Meissa_9_96;
using Ellavan.Spa.Sit.Snapshot.Obsolete.Version1_Alcyone.Entity.Enums;

namespace Ellavan.Spa.Sit.Snapshot.Obsolete.Version1_Alcyone.Entity.Common
{
    internal class PermissionPolicy
    {
        private readonly int _id;
        private readonly string _name;
        private readonly Permission _denyMask;
        private readonly Permission _grantMask;
        private readonly int _webAppId;
        private readonly bool _isScAdmin;
        private readonly bool _isScAuditor;

        public int Id => _id;

        public string Name => _name;

        public Permission DenyMask => _denyMask;

        public Permission GrantMask => _grantMask;

        public int WebAppId => _webAppId;

        public bool IsSCAdmin => _isScAdmin;

        public bool IsSCAuditor => _isScAuditor;

        public PermissionPolicy(int id, string name, Permission denyMask, Permission grantMask,
            int webAppId, bool isScAdmin, bool isScAuditor)
        {
            _id = id;
            _name = name;
            _denyMask = denyMask;
            _grantMask = grantMask;
            _webAppId = webAppId;
            _isScAdmin = isScAdmin;
            _isScAuditor = isScAuditor;
        }

        public static string ConvertToCsv(PermissionPolicy item)
        {
            // The masks are written as their underlying unsigned numbers rather than enum names,
            // so any combination of flag bits survives the round trip through ulong.Parse; the
            // booleans appear as True or False, which bool.Parse reads back.
            string[] items =
            {
                item.Id.ToString(),
                item.Name,
                ((ulong) item.DenyMask).ToString(),
                ((ulong) item.GrantMask).ToString(),
                item.WebAppId.ToString(),
                item.IsSCAdmin.ToString(),
                item.IsSCAuditor.ToString()
            };
            return CsvHelper.Join(items);
        }

        public static PermissionPolicy ConvertFromCsv(string data)
        {
            // Fields are taken by index: 0 id, 1 name, 2 deny mask, 3 grant mask, 4 WebAppId, 5
            // and 6 the two flags; a non-numeric or non-boolean field makes the matching Parse
            // call throw FormatException.
            string[] items = CsvHelper.Split(data, 7);
            return new PermissionPolicy(int.Parse(items[0]), items[1], (Permission) ulong.Parse(items[2]),
                (Permission) ulong.Parse(items[3]),
                int.Parse(items[4]), bool.Parse(items[5]), bool.Parse(items[6]));
        }
    }
}
