/*
 * Extends the container registrator so that, besides recording container errors and warnings, it
 * can create registrators for items of the same container operation. Create builds an
 * ItemSitEventViewerRegistratorWithStatus that shares this object's writer, inner registrator,
 * converter and name provider. As a result, item errors reach the same event writer and the same
 * status registrator as container errors.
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
    internal class ContainerItemEventViewerRegistratorWithStatus : EventViewer.ContainerEventViewerRegistratorWithStatus, ICreationPolicy<ItemKey, IStatusRegistrator>
    {
        private readonly EventViewer.ISitEventWriter _eventWriter;
        private readonly IStatusRegistrator _registrator;
        private readonly ContainerOperationKey _cKey;
        private readonly IConverter<string, string> _converter;
        private readonly IProvider<ContainerKey, string> _containerNameProvider;

        public ContainerItemEventViewerRegistratorWithStatus(EventViewer.ISitEventWriter eventWriter, IStatusRegistrator registrator, ContainerOperationKey cKey, IConverter<string, string> converter, IProvider<ContainerKey, string> containerNameProvider)
            : base(eventWriter, registrator, cKey, converter, containerNameProvider)
        {
            _eventWriter = eventWriter ?? throw new ArgumentNullException(nameof(eventWriter));
            _registrator = registrator ?? throw new ArgumentNullException(nameof(registrator));
            _cKey = cKey ?? throw new ArgumentNullException(nameof(cKey));
            _converter = converter ?? throw new ArgumentNullException(nameof(converter));
            _containerNameProvider = containerNameProvider ?? throw new ArgumentNullException(nameof(containerNameProvider));
        }
        public IStatusRegistrator Create(ItemKey iKey)
        {
            // The item's operation key reuses the container operation's OperationName together
            // with the given item key. Each call returns a new registrator, and nothing is cached
            // per item key.
            return new ItemSitEventViewerRegistratorWithStatus(_eventWriter, _registrator, new ItemOperationKey(_cKey.OperationName, iKey), _converter, _containerNameProvider);
        }
    }
}
