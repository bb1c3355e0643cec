/*
 * Builds, for one container operation, a single registrator that both records the container's
 * status and creates registrators for the items inside it. Create asks the core status factory for
 * the container's status registrator and binds the operation key into the error converter. It
 * hands both, with the event writer and the container name provider, to a
 * ContainerItemEventViewerRegistratorWithStatus. That one object fills both slots of the returned
 * tuple, so container and item registration go through shared state.
 */
using System;
using Ellavan.Common.Sit.Converter;
using Ellavan.Common.Sit.CreationPolicy;
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.OperationService.Keys;
using Ellavan.Common.Sit.Provider;
using Ellavan.Common.Sit.Status.EventViewer;

namespace Ellavan.Common.Sit.Status.Factory
{
    public class ContainerItemStatusRegistratorFactory : ICreationPolicy<ContainerOperationKey,
        Tuple<IStatusRegistrator, ICreationPolicy<ItemKey, IStatusRegistrator>>>
    {
        public ContainerItemStatusRegistratorFactory(
            ISitEventWriter sitEventWriter,
            IStatusRegistratorFactory statusRegistratorFactoryCore,
            IProvider<ContainerKey, string> containerNameProvider,
            Func<string, OperationKey, string> errorConverter)
        {
            // All four dependencies are checked here, so a missing one fails at construction and
            // not on the first Create call.
            if (sitEventWriter == null)
                throw new ArgumentNullException(nameof(sitEventWriter));
            if (statusRegistratorFactoryCore == null)
                throw new ArgumentNullException(nameof(statusRegistratorFactoryCore));
            if (containerNameProvider == null)
                throw new ArgumentNullException(nameof(containerNameProvider));
            if (errorConverter == null)
                throw new ArgumentNullException(nameof(errorConverter));

            this.sitEventWriter = sitEventWriter;
            this.statusRegistratorFactoryCore = statusRegistratorFactoryCore;
            this.containerNameProvider = containerNameProvider;
            this.errorConverter = errorConverter;
        }

        public Tuple<IStatusRegistrator, ICreationPolicy<ItemKey, IStatusRegistrator>> Create(
            ContainerOperationKey containerOperationKey)
        {
            // The lambda captures this call's key, so each error string later given to the
            // converter becomes errorConverter(error, containerOperationKey); nothing is converted
            // at this point.
            var containerErrorConverter =
                new FunctionConverter<string, string>(error => errorConverter(error, containerOperationKey));

            var itemStatusRegistratorFactoryWithEventViewer = new ContainerItemEventViewerRegistratorWithStatus(
                sitEventWriter, statusRegistratorFactoryCore.GetContainerStatusRegistrator(containerOperationKey),
                containerOperationKey,
                containerErrorConverter, containerNameProvider);
            // Item1 and Item2 are the same instance: it acts both as the container registrator and
            // as the ItemKey creation policy.
            return new Tuple<IStatusRegistrator, ICreationPolicy<ItemKey, IStatusRegistrator>>(
                itemStatusRegistratorFactoryWithEventViewer, itemStatusRegistratorFactoryWithEventViewer);
        }

        private readonly ISitEventWriter sitEventWriter;
        private readonly IStatusRegistratorFactory statusRegistratorFactoryCore;
        private readonly IProvider<ContainerKey, string> containerNameProvider;
        private readonly Func<string, OperationKey, string> errorConverter;
    }
}
