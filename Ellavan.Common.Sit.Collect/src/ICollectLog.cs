/*
 * Receives the error and warning messages raised while collecting.
 */
namespace Ellavan.Common.Sit.Collect
{
    public interface ICollectLog
    {
        void CollectErrorHasOccured(string error);

        void CollectWarningHasOccured(string warning);
    }
}
