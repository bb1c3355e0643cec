/*
 * Describes a GPO object captured in a session: its name, GUID, item and the list of setting
 * folders it holds.
 */
using System.Collections.Generic;

namespace Ellavan.Common.StateInTimeUpload
{
    public interface IConfRepGPOObject
    {
        IConfRepSession Session { get; set; }
        IConfRepItem Item { get; set; }
        string ObjectName { get; set; }
        string ObjectGUID { get; set; }
        List<IConfRepGPOFolder> GPOFolders { get; set; }
    }
}
