using Ellavan.AuditCore;
using Ellavan.O365.Teams.Common.Utils.Extensions;


namespace Ellavan.O365.Teams.Common.Utils.Extensions
{
    public enum IACNodeRead
    {
        /// <summary>
        /// ReadMandatory is distinct from ReadOnly. CreateIfNotExists may add the node when it is
        /// absent.
        /// </summary>
        ReadOnly = 0,
        CreateIfNotExists = 1,
        ReadMandatory = 2,
        /// <summary>A missing node reads as null, as with ReadOnly.</summary>
        NullIfNotExists = 3
    }
}
