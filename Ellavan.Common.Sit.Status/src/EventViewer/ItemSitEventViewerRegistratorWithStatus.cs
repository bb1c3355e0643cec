/*
 * Combines the item-level event writing of ItemSitEventViewerRegistrator with forwarding to a
 * wrapped status registrator. Each Add call first writes the item name, the resolved container
 * name and the converted message to the writer. Only if that write returns true does it pass the
 * original error or warning to the inner registrator and return its result. Start and finish
 * notifications bypass the writer and go only to the inner registrator, so any ordering rules for
 * them are those the inner registrator enforces.
 */
using System;
using Ellavan.Common.Sit.Converter;
using Ellavan.Common.Sit.CreationPolicy;
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.OperationService.Keys;
using Ellavan.Common.Sit.Provider;
using Ellavan.Common.Sit.Status.EventViewer;
using Ellavan.Common.Sit.Status;

namespace Ellavan.Common.Sit.Status.EventViewer
{
    internal class ItemSitEventViewerRegistratorWithStatus : IStatusRegistrator
    {
        private readonly ISitEventWriter _eventWriter;
        private readonly IStatusRegistrator _registrator;
        /// <summary>
        /// Supplies the item name and, through ItemKey.Container, the key that the name provider
        /// turns into a container name.
        /// </summary>
        private readonly ItemOperationKey _iKey;
        private readonly IConverter<string, string> _converter;
        private readonly IProvider<ContainerKey, string> _containerNameProvider;

        public ItemSitEventViewerRegistratorWithStatus(ISitEventWriter eventWriter, IStatusRegistrator registrator, ItemOperationKey iKey, IConverter<string, string> converter, IProvider<ContainerKey, string> containerNameProvider)
        {
            _eventWriter = eventWriter ?? throw new ArgumentNullException(nameof(eventWriter));
            _registrator = registrator ?? throw new ArgumentNullException(nameof(registrator));
            _iKey = iKey ?? throw new ArgumentNullException(nameof(iKey));
            _converter = converter ?? throw new ArgumentNullException(nameof(converter));
            _containerNameProvider = containerNameProvider ?? throw new ArgumentNullException(nameof(containerNameProvider));
        }
        public void NotifyOperationStarted()
        {
            _registrator.NotifyOperationStarted();
        }
        public bool AddError(Exception err)
        {
            // A false from the writer short-circuits: false is returned and the inner registrator
            // is not called, so it only records entries the writer accepted.
            if (_eventWriter.AddItemError(_iKey.ItemKey.Name, _containerNameProvider.Get(_iKey.ItemKey.Container), _converter.Convert(err.Message)))
                return _registrator.AddError(err);
            return false;
        }
        public bool AddError(string err)
        {
            if (_eventWriter.AddItemError(_iKey.ItemKey.Name, _containerNameProvider.Get(_iKey.ItemKey.Container), _converter.Convert(err)))
                return _registrator.AddError(err);
            return false;
        }

        public bool AddWarning(Exception warn)
        {
            // Warnings follow the same gate as errors, using AddItemWarning and the inner
            // AddWarning.
            if (_eventWriter.AddItemWarning(_iKey.ItemKey.Name, _containerNameProvider.Get(_iKey.ItemKey.Container), _converter.Convert(warn.Message)))
                return _registrator.AddWarning(warn);
            return false;
        }

        public bool AddWarning(string warn)
        {
            if (_eventWriter.AddItemWarning(_iKey.ItemKey.Name, _containerNameProvider.Get(_iKey.ItemKey.Container), _converter.Convert(warn)))
                return _registrator.AddWarning(warn);
            return false;
        }
        public void NotifyOperationFinished()
        {
            _registrator.NotifyOperationFinished();
        }
    }
}
