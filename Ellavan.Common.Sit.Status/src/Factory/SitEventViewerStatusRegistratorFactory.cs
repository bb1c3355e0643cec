/*
 * Creates registrators that pair the event writer with a status registrator from a core factory,
 * at common, container and item level. Each Get call asks statusRegistratorFactoryCore for the
 * registrator of the same level and key. It builds a converter that binds that key into
 * errorConverter and passes both, with the writer, to the matching WithStatus type.
 * SitEventViewerRegistratorFactory builds registrators with no core factory behind them, while
 * this factory keeps the core factory's registrators in the chain.
 */
using System;
using Ellavan.Common.Sit.Converter;
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.OperationService.Keys;
using Ellavan.Common.Sit.Provider;
using Ellavan.Common.Sit.Status.EventViewer;

namespace Ellavan.Common.Sit.Status.Factory
{
    public class SitEventViewerStatusRegistratorFactory : IStatusRegistratorFactory
    {
        public SitEventViewerStatusRegistratorFactory(ISitEventWriter eventViewerNew,
            IStatusRegistratorFactory statusRegistratorFactoryCore,
            IProvider<ContainerKey, string> containerNameProvider, Func<string, OperationKey, string> errorConverter)
        {
            // Every dependency, the core factory included, must be non-null; a missing one throws
            // here rather than in a later Get call.
            if (eventViewerNew == null)
                throw new ArgumentNullException("eventViewerNew");
            if (statusRegistratorFactoryCore == null)
                throw new ArgumentNullException("statusRegistratorFactoryCore");
            if (containerNameProvider == null)
                throw new ArgumentNullException("containerNameProvider");
            if (errorConverter == null)
                throw new ArgumentNullException("errorConverter");

            this.eventViewerNew = eventViewerNew;
            this.statusRegistratorFactoryCore = statusRegistratorFactoryCore;
            this.containerNameProvider = containerNameProvider;
            this.errorConverter = errorConverter;
        }

        public IStatusRegistrator GetCommonStatusRegistrator(CommonOperationKey commonOperationKey)
        {
            var changeConverter =
                new FunctionConverter<string, string>(change => errorConverter(change, commonOperationKey));
            // The core factory is called once per Get call, so each returned registrator wraps its
            // own core registrator; nothing is cached here.
            return new CommonEventViewerRegistratorWithStatus(
                eventViewerNew,
                statusRegistratorFactoryCore.GetCommonStatusRegistrator(commonOperationKey),
                commonOperationKey,
                changeConverter);
        }

        public IStatusRegistrator GetContainerStatusRegistrator(ContainerOperationKey containerOperationKey)
        {
            var changeConverter =
                new FunctionConverter<string, string>(change => errorConverter(change, containerOperationKey));
            // Container and item levels also receive containerNameProvider, but the common level
            // does not.
            return new ContainerEventViewerRegistratorWithStatus(
                eventViewerNew,
                statusRegistratorFactoryCore.GetContainerStatusRegistrator(containerOperationKey),
                containerOperationKey,
                changeConverter,
                containerNameProvider);
        }

        public IStatusRegistrator GetItemStatusRegistrator(ItemOperationKey itemOperationKey)
        {
            var changeConverter =
                new FunctionConverter<string, string>(change => errorConverter(change, itemOperationKey));
            // The item registrator is built from the item-level core registrator and the item key,
            // and that key reaches errorConverter as its OperationKey argument.
            return new ItemSitEventViewerRegistratorWithStatus(eventViewerNew,
                statusRegistratorFactoryCore.GetItemStatusRegistrator(itemOperationKey),
                itemOperationKey, changeConverter, containerNameProvider);
        }

        private readonly ISitEventWriter eventViewerNew;
        private readonly IStatusRegistratorFactory statusRegistratorFactoryCore;
        private readonly IProvider<ContainerKey, string> containerNameProvider;
        private readonly Func<string, OperationKey, string> errorConverter;
    }
}
