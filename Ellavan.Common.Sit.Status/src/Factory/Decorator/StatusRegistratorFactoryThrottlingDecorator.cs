/*
 * Decorates an IStatusRegistratorFactory so that each registrator it returns, at common, container
 * or item level, is wrapped in a StatusRegistratorThrottlingDecorator using one fixed period.
 */
using Ellavan.Common.Sit.OperationService.Keys;
using Ellavan.Common.Sit.Status.Decorator;
using System;

namespace Ellavan.Common.Sit.Status.Factory.Decorator
{
    public class StatusRegistratorFactoryThrottlingDecorator : IStatusRegistratorFactory
    {
        private readonly TimeSpan throttlingPeriod;
        private readonly IStatusRegistratorFactory target;

        public StatusRegistratorFactoryThrottlingDecorator(TimeSpan throttlingPeriod, IStatusRegistratorFactory target)
        {
            // The period is stored as given, without a range check, and passed unchanged to every
            // decorator this factory creates.
            this.throttlingPeriod = throttlingPeriod;
            this.target = target ?? throw new ArgumentNullException("target");
        }

        /// <summary>
        /// Each Get call wraps a new result from target in a new decorator, so no wrapper is reused
        /// across keys or calls.
        /// </summary>
        public IStatusRegistrator GetCommonStatusRegistrator(CommonOperationKey commonOperationKey)
        {
            return new StatusRegistratorThrottlingDecorator(target.GetCommonStatusRegistrator(commonOperationKey),
                throttlingPeriod);
        }

        public IStatusRegistrator GetContainerStatusRegistrator(ContainerOperationKey containerOperationKey)
        {
            return new StatusRegistratorThrottlingDecorator(target.GetContainerStatusRegistrator(containerOperationKey),
                throttlingPeriod);
        }

        public IStatusRegistrator GetItemStatusRegistrator(ItemOperationKey itemOperationKey)
        {
            return new StatusRegistratorThrottlingDecorator(target.GetItemStatusRegistrator(itemOperationKey),
                throttlingPeriod);
        }
    }
}
