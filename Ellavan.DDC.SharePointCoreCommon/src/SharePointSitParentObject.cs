/*
 * Holds an object's Guid, its parent's Guid and an object type string as plain settable
 * properties. Nothing validates them, and ObjectType stays null until assigned.
 */
using System;

namespace Ellavan.DDC.SharePointCoreCommon
{
    public class SharePointSitParentObject
    {
        private Guid parentGuid;
        private Guid objectGuid;
        private string objectType;

        public Guid ParentGuid
        {
            get => parentGuid;
            set => parentGuid = value;
        }

        public Guid ObjectGuid
        {
            get => objectGuid;
            set => objectGuid = value;
        }

        public string ObjectType
        {
            get => objectType;
            set => objectType = value;
        }
    }
}
