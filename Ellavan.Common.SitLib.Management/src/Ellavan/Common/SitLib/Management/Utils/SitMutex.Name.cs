// Lost half of SitMutex (the class is partial), written from its caller: the suffix of the
// per-theme, per-audited-system lock names.
namespace Ellavan.Common.SitLib.Management.Utils
{
    public partial class SitMutex
    {
        private const string SIT_MUTEX = "SitMutex";
    }
}
