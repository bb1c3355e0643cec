/*
 * Declares item-level status on top of the status client: collection errors, failures and
 * warnings, a finished mark and check, and separate clearing of errors and warnings.
 */
namespace Ellavan.Spa.Common.Sit.StatusStorage
{
    internal interface IItemStatus : IStatusClient
    {
        void AddCollectError(string error);

        void AddCollectFailed(string error);

        void AddCollectWarning(string warning);

        void AddCollectFinished();

        bool IsCollectFinished();

        void ClearCollectErrors();

        void ClearCollectWarnings();
    }
}
