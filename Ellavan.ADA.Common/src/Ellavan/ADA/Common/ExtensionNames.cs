/*
 * C-prefixed members use 1 to 3; each U-prefixed twin is the same number plus 100.
 */
namespace Ellavan.ADA.Common
{
    public enum ExtensionNames
    {
        CRegistrySettings = 1,
        URegistrySettings = 101,
        CAssignedApplications = 2,
        UAssignedApplications = 102,
        CScripts = 3,
        UScripts = 103
    }
}
