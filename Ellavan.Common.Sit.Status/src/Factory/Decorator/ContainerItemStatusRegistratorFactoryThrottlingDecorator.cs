/*
 * Wraps another container-and-items factory so that every registrator it returns sits inside a
 * StatusRegistratorThrottlingDecorator with the same period. Create calls the target once and
 * wraps its container registrator at once. It returns a new item policy that wraps each item
 * registrator only when that registrator is asked for.
 */
using System;
using Ellavan.Common.Sit.CreationPolicy;
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.OperationService.Keys;
using Ellavan.Common.Sit.Status.Decorator;

namespace Ellavan.Common.Sit.Status.Factory.Decorator
{
    public class ContainerItemStatusRegistratorFactoryThrottlingDecorator :
        ICreationPolicy<ContainerOperationKey, Tuple<IStatusRegistrator, ICreationPolicy<ItemKey, IStatusRegistrator>>>
    {
        private readonly TimeSpan logThrottlingPeriod;

        private readonly ICreationPolicy<ContainerOperationKey,
                Tuple<IStatusRegistrator, ICreationPolicy<ItemKey, IStatusRegistrator>>>
            target;

        public ContainerItemStatusRegistratorFactoryThrottlingDecorator(TimeSpan logThrottlingPeriod,
            ICreationPolicy<ContainerOperationKey, Tuple<IStatusRegistrator, ICreationPolicy<ItemKey, IStatusRegistrator>>>
                target)
        {
            this.logThrottlingPeriod = logThrottlingPeriod;
            this.target = target ?? throw new ArgumentNullException("target");
        }

        public Tuple<IStatusRegistrator, ICreationPolicy<ItemKey, IStatusRegistrator>> Create(
            ContainerOperationKey context)
        {
            // The target runs once per Create, and the item policy below reuses this result's
            // Item2 for every key instead of calling the target again.
            Tuple<IStatusRegistrator, ICreationPolicy<ItemKey, IStatusRegistrator>> createResult = target.Create(context);
            var  containerStatusRegistrator =
                new StatusRegistratorThrottlingDecorator(createResult.Item1, logThrottlingPeriod);

            ICreationPolicy<ItemKey, IStatusRegistrator> itemStatusRegistratorFactory =
                FunctionCreationPolicy.Create<ItemKey, IStatusRegistrator>(key =>
                {
                    // Each key gets a fresh decorator around whatever Item2 returns. Decorators
                    // are not cached or shared between keys, so two calls with one key give two
                    // separate wrappers.
                    IStatusRegistrator establishedItemStatusRegistrator = createResult.Item2.Create(key);

                    var registrator =
                        new StatusRegistratorThrottlingDecorator(establishedItemStatusRegistrator,
                            logThrottlingPeriod);

                    return registrator;
                });

            return new Tuple<IStatusRegistrator, ICreationPolicy<ItemKey, IStatusRegistrator>>(
                containerStatusRegistrator, itemStatusRegistratorFactory);
        }
    }
}
