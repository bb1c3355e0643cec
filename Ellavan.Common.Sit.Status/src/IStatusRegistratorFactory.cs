/*
 * Contract for obtaining a status registrator for an operation identified by a common, container
 * or item key.
 */
using Ellavan.Common.Sit.OperationService.Keys;

namespace Ellavan.Common.Sit.Status
{
    public interface IStatusRegistratorFactory
    {
        IStatusRegistrator GetCommonStatusRegistrator(CommonOperationKey commonOperationKey);

        IStatusRegistrator GetContainerStatusRegistrator(ContainerOperationKey containerOperationKey);

        IStatusRegistrator GetItemStatusRegistrator(ItemOperationKey itemOperationKey);

    }
}
