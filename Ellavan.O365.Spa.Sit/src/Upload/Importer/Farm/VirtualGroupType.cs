/*
 * Virtual group kinds with their numbers fixed explicitly at 0 and 1.
 */
namespace Ellavan.O365.Spa.Sit.Upload.Importer.Farm
{
    enum VirtualGroupType
    {
        AllExternals = 0,
        RestrictedByDomainExternals = 1
    }
}
