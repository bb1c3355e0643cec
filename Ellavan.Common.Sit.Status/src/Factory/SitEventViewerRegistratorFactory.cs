/*
 * Creates registrators that only write to the event writer, one kind per operation level, with no
 * separate status registrator behind them. For each call it binds the operation key into the
 * shared error converter. It then passes that converter, the writer and the key to the matching
 * registrator type.
 */
using System;
using Ellavan.Common.Sit.Converter;
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.OperationService.Keys;
using Ellavan.Common.Sit.Provider;
using Ellavan.Common.Sit.Status.EventViewer;

namespace Ellavan.Common.Sit.Status.Factory
{
    public class SitEventViewerRegistratorFactory : IStatusRegistratorFactory
    {
        public SitEventViewerRegistratorFactory(ISitEventWriter eventViewerNew,
            IProvider<ContainerKey, string> containerNameProvider, Func<string, OperationKey, string> errorConverter)
        {
            // All three dependencies are required up front, although the common-level registrator
            // is built without the container name provider.
            if (eventViewerNew == null)
                throw new ArgumentNullException("eventViewerNew");
            if (containerNameProvider == null)
                throw new ArgumentNullException("containerNameProvider");
            if (errorConverter == null)
                throw new ArgumentNullException("errorConverter");

            this.eventViewerNew = eventViewerNew;
            this.containerNameProvider = containerNameProvider;
            this.errorConverter = errorConverter;
        }

        public IStatusRegistrator GetCommonStatusRegistrator(CommonOperationKey commonOperationKey)
        {
            // The key is captured, so each change string is later converted as
            // errorConverter(change, commonOperationKey). The container and item methods repeat
            // this pattern with their own keys.
            var changeConverter =
                new FunctionConverter<string, string>(change => errorConverter(change, commonOperationKey));
            return new CommonEventViewerRegistrator(eventViewerNew, commonOperationKey, changeConverter);
        }

        public IStatusRegistrator GetContainerStatusRegistrator(ContainerOperationKey containerOperationKey)
        {
            var changeConverter =
                new FunctionConverter<string, string>(change => errorConverter(change, containerOperationKey));
            // Container and item registrators, unlike the common one, also receive
            // containerNameProvider, which maps a ContainerKey to a string.
            return new ContainerEventViewerRegistrator(eventViewerNew, containerOperationKey, changeConverter,
                containerNameProvider);
        }

        public IStatusRegistrator GetItemStatusRegistrator(ItemOperationKey itemOperationKey)
        {
            var changeConverter =
                new FunctionConverter<string, string>(change => errorConverter(change, itemOperationKey));
            return new ItemSitEventViewerRegistrator(eventViewerNew, itemOperationKey, changeConverter,
                containerNameProvider);
        }

        private readonly ISitEventWriter eventViewerNew;
        private readonly IProvider<ContainerKey, string> containerNameProvider;
        private readonly Func<string, OperationKey, string> errorConverter;
    }
}
