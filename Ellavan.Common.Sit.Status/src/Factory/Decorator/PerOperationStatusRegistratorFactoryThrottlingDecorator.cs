/*
 * Decorates an IStatusRegistratorFactory so that each common, container and item registrator it
 * hands out is wrapped in a PerOperationStatusRegistratorThrottlingDecorator, which takes no
 * period.
 */
using Ellavan.Common.Sit.OperationService.Keys;
using Ellavan.Common.Sit.Status.Decorator;
using System;

namespace Ellavan.Common.Sit.Status.Factory.Decorator
{
    public class PerOperationStatusRegistratorFactoryThrottlingDecorator : IStatusRegistratorFactory
    {
        private readonly IStatusRegistratorFactory target;

        public PerOperationStatusRegistratorFactoryThrottlingDecorator(IStatusRegistratorFactory target)
        {
            this.target = target ?? throw new ArgumentNullException("target");
        }

        /// <summary>
        /// Every call asks the target for a new registrator and wraps it in a new decorator. This
        /// class holds no state beyond target, so it shares nothing between calls.
        /// </summary>
        public IStatusRegistrator GetCommonStatusRegistrator(CommonOperationKey commonOperationKey)
        {
            return new PerOperationStatusRegistratorThrottlingDecorator(target.GetCommonStatusRegistrator(commonOperationKey));
        }

        public IStatusRegistrator GetContainerStatusRegistrator(ContainerOperationKey containerOperationKey)
        {
            return new PerOperationStatusRegistratorThrottlingDecorator(target.GetContainerStatusRegistrator(containerOperationKey));
        }

        public IStatusRegistrator GetItemStatusRegistrator(ItemOperationKey itemOperationKey)
        {
            return new PerOperationStatusRegistratorThrottlingDecorator(target.GetItemStatusRegistrator(itemOperationKey));
        }
    }
}
