/*
 * Groups a session, an item, an object's name and GUID string, and its folder list, with no
 * behaviour of its own.
 */
namespace Ellavan.Common.StateInTimeUpload
{
    using System.Collections.Generic;

    public class ConfRepGPOObject : IConfRepGPOObject
    {
        public IConfRepSession Session { get; set; }

        public IConfRepItem Item { get; set; }

        public string ObjectName { get; set; }

        public string ObjectGUID { get; set; }

        public List<IConfRepGPOFolder> GPOFolders { get; set; }
    }
}
