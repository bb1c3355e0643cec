/*
 * Holds an object's Guid with its path string as plain settable properties, without validation.
 */
using System;

namespace Ellavan.DDC.SharePointCoreCommon
{
    public class SharePointSitPathObject
    {
        private Guid objectGuid;
        private string objectPath;
        public Guid ObjectGuid { get=>objectGuid; set=>objectGuid=value; }
        public string ObjectPath { get=>objectPath; set=>objectPath=value; }
    }
}
