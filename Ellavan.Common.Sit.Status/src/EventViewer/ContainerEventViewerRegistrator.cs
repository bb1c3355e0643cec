/*
 * Writes statuses as events tied to one container. Every add looks up the container's name through
 * the provider, using the container key of the operation key given at construction. It converts
 * the message text and returns the result of the event writer's AddContainerError or
 * AddContainerWarning. Operation start and finish do nothing.
 */
using System;
using Ellavan.Common.Sit.Converter;
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.OperationService.Keys;
using Ellavan.Common.Sit.Provider;

namespace Ellavan.Common.Sit.Status.EventViewer
{
	/// <summary>
	/// Регистратор статусов в Event Viewer для операций, относящихся к объекту
	/// </summary>
	internal class ContainerEventViewerRegistrator : IStatusRegistrator
	{
		private readonly ISitEventWriter sitEventWriter;
		/// <summary>
		/// Only its ContainerKey is read, once on every add.
		/// </summary>
		private readonly ContainerOperationKey containerOperationKey;
		private readonly IConverter<string, string> messageConverter;
		private readonly IProvider<ContainerKey, string> containerNameProvider;

		public ContainerEventViewerRegistrator(
			ISitEventWriter sitEventWriter, ContainerOperationKey containerOperationKey, IConverter<string, string> messageConverter, IProvider<ContainerKey, string> containerNameProvider)
		{
            this.sitEventWriter = sitEventWriter ?? throw new ArgumentNullException(nameof(sitEventWriter));
            this.containerOperationKey = containerOperationKey ?? throw new ArgumentNullException(nameof(containerOperationKey));
            this.messageConverter = messageConverter ?? throw new ArgumentNullException(nameof(messageConverter));
            this.containerNameProvider = containerNameProvider ?? throw new ArgumentNullException(nameof(containerNameProvider));
		}

		public void NotifyOperationStarted()
		{
			// Событие Event Viewer не требует инициализации
		}

		public bool AddError(Exception exception)
        {
            // The name is fetched again on each call and not cached, so each event uses what the
            // provider returns at that moment. Arguments are evaluated left to right, so the
            // lookup runs before the conversion, and an exception from the lookup skips both the
            // conversion and the write.
            return this.sitEventWriter.AddContainerError(this.containerNameProvider.Get(this.containerOperationKey.ContainerKey), this.messageConverter.Convert(exception.Message));
		}

		public bool AddError(string message)
        {
            return this.sitEventWriter.AddContainerError(this.containerNameProvider.Get(this.containerOperationKey.ContainerKey), this.messageConverter.Convert(message));
		}

		public bool AddWarning(Exception exception)
        {
            return this.sitEventWriter.AddContainerWarning(this.containerNameProvider.Get(this.containerOperationKey.ContainerKey), this.messageConverter.Convert(exception.Message));
		}

		public bool AddWarning(string message)
        {
            return this.sitEventWriter.AddContainerWarning(this.containerNameProvider.Get(this.containerOperationKey.ContainerKey), this.messageConverter.Convert(message));
		}

		public void NotifyOperationFinished()
		{
			// Событие Event Viewer не требует освобождения ресурсов
		}
	}
}
