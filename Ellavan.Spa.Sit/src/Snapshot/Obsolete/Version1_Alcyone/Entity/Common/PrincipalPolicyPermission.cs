/*
 * Pairs a user policy id with a permission policy id and converts that pair to and from a
 * two-field CSV line through CsvHelper.
 */
using System;
using Ellavan.Spa.Common.Obsolete.Meissa_9_96;

namespace Ellavan.Spa.Sit.Snapshot.Obsolete.Version1_Alcyone.Entity.Common
{
    internal class PrincipalPolicyPermission
    {
        /// <summary>
        /// Both fields are integer ids; the PermissionPolicy property shares its name with the
        /// PermissionPolicy class but returns only an int.
        /// </summary>
        private readonly int _userPolicy;
        private readonly int _permissionPolicy;

        public int UserPolicy => _userPolicy;

        public int PermissionPolicy => _permissionPolicy;

        public PrincipalPolicyPermission(int userPolicy, int permissionPolicy)
        {
            _userPolicy = userPolicy;
            _permissionPolicy = permissionPolicy;
        }

        public static string ConvertToCsv(PrincipalPolicyPermission item)
        {
            string[] items = {item.UserPolicy.ToString(), item.PermissionPolicy.ToString()};
            return CsvHelper.Join(items);
        }

        public static PrincipalPolicyPermission ConvertFromCsv(string data)
        {
            // Index 0 is read as the user policy id and index 1 as the permission policy id,
            // matching the order ConvertToCsv writes.
            string[] items = CsvHelper.Split(data, 2);
            return new PrincipalPolicyPermission(int.Parse(items[0]), int.Parse(items[1]));
        }
    }
}
