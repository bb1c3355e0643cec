/*
 * Declares collection status reporting: start and finish notices, error, failure and warning
 * entries, and a finished check.
 */
namespace Ellavan.Spa.Common.Sit.StatusStorage
{
    public interface ICollectStatus
    {
        void NotifyCollectionStarted();

        void NotifyCollectFinished();

        void AddCollectError(string error);

        void AddCollectFailed(string error);

        void AddCollectWarning(string warning);

        bool IsCollectFinished();
    }
}
