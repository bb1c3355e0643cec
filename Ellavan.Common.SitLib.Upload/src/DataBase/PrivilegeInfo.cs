/*
 * Holds a named privilege entry with a type code and a BitArray mask. The first constructor sets
 * code 1 for a category or 0 otherwise, and the second sets code 2 for a role.
 */
using Ellavan.Common.SitLib.Ellavan_Audit_4_VMA_NetEnterprise;
using System.Collections;

namespace Ellavan.Common.SitLib.Upload.DataBase
{
    /// <summary>
    /// Класс для информации о привелегиях 
    /// </summary>
    public class PrivilegeInfo
    {
        private readonly int _privilegeType;
        private readonly string _name;
        private readonly BitArray _mask;

        public PrivilegeInfo(bool isCategory, string privilegeName, BitArray mask)
        {
            _privilegeType = isCategory ? 1 : 0;
            _name = privilegeName;
            // The mask is kept as passed, so later changes to the caller's BitArray show through
            // Mask.
            _mask = mask;
        }

        public PrivilegeInfo(string roleName, BitArray mask)
        {
            _privilegeType = 2;
            // A null role name is replaced by a resource string, so roles never have a null Name;
            // the first constructor keeps a null name as it is.
            _name = roleName ?? Resources.SuccessDescription;
            _mask = mask;
        }

        public int PrivilegeType { get { return _privilegeType; } }
        public string Name { get { return _name; } }
        public BitArray Mask { get { return _mask; } }
    }
}
