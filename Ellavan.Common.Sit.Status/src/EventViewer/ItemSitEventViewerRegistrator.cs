/*
 * Writes item-level errors and warnings to an event writer, with no further registrator behind it.
 * Each Add call takes the item name from the operation key, resolves the owning container's name
 * through the provider, converts the message, and returns whatever the writer returns. The start
 * and finish notifications are empty, so this registrator keeps no state between calls and accepts
 * them in any order.
 */
using System;
using Ellavan.Common.Sit.Converter;
using Ellavan.Common.Sit.CreationPolicy;
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.OperationService.Keys;
using Ellavan.Common.Sit.Provider;
using Ellavan.Common.Sit.Status;

namespace Ellavan.Common.Sit.Status.EventViewer
{
    internal class ItemSitEventViewerRegistrator : IStatusRegistrator
    {
        private readonly ISitEventWriter _eventWriter;
        private readonly ItemOperationKey _iKey;
        private readonly IConverter<string, string> _converter;
        /// <summary>
        /// Used with ItemKey.Container, so every item entry carries both the item name and the name
        /// of the container that holds it.
        /// </summary>
        private readonly IProvider<ContainerKey, string> _containerNameProvider;

        public ItemSitEventViewerRegistrator(ISitEventWriter eventWriter, ItemOperationKey iKey, IConverter<string, string> converter, IProvider<ContainerKey, string> containerNameProvider)
        {
            _eventWriter = eventWriter ?? throw new ArgumentNullException(nameof(eventWriter));
            _iKey = iKey ?? throw new ArgumentNullException(nameof(iKey));
            _converter = converter ?? throw new ArgumentNullException(nameof(converter));
            _containerNameProvider = containerNameProvider ?? throw new ArgumentNullException(nameof(containerNameProvider));
        }
        public void NotifyOperationStarted()
        {
            //do nothing by design
        }
        public bool AddError(Exception err)
        {
            // For an exception only its Message is converted and written; the stack trace and any
            // inner exceptions are not recorded.
            return _eventWriter.AddItemError(_iKey.ItemKey.Name, _containerNameProvider.Get(_iKey.ItemKey.Container), _converter.Convert(err.Message));
        }
        public bool AddError(string err)
        {
            return _eventWriter.AddItemError(_iKey.ItemKey.Name, _containerNameProvider.Get(_iKey.ItemKey.Container), _converter.Convert(err));
        }
        public bool AddWarning(Exception warn)
        {
            return _eventWriter.AddItemWarning(_iKey.ItemKey.Name, _containerNameProvider.Get(_iKey.ItemKey.Container), _converter.Convert(warn.Message));
        }
        public bool AddWarning(string warn)
        {
            return _eventWriter.AddItemWarning(_iKey.ItemKey.Name, _containerNameProvider.Get(_iKey.ItemKey.Container), _converter.Convert(warn));
        }
        public void NotifyOperationFinished()
        {
            //do nothing by design
        }
    }
}
