/*
 * Plain data holder for one permission entry: a property ID, granted access and deny masks, an
 * object GUID, a name and a property type, with no validation and only the type defaults.
 */
using System;

namespace Ellavan.Common.StateInTimeUpload
{
    public class ConfRepPermission : IConfRepPermission
    {
        public Int64 PropertyId
        {
            get;
            set;
        }

        public int GrantedAccessMask
        {
            get;
            set;
        }

        public int GrantedDenyMask
        {
            get;
            set;
        }

        public Guid ObjectGuid
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }

        public ConfRepPropertyType Type
        {
            get;
            set;
        }
    }
}
