/*
 * Holds an object's Guid paired with its parent's Guid as plain settable properties, with no
 * checks.
 */
using System;

namespace Ellavan.DDC.SharePointCoreCommon
{
    public class SharePointParentDependencyObject
    {
        private Guid parentGuid;
        private Guid objectGuid;
        public Guid ParentGuid { get=>parentGuid;set=>parentGuid=value; }
        public Guid ObjectGuid { get=>objectGuid; set=>objectGuid=value; }
    }
}
