/*
 * Public entry that runs risk indexing, taking no arguments and returning nothing.
 */
namespace Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks
{
    public interface IRiskIndexer
    {
        void Index();
    }
}
