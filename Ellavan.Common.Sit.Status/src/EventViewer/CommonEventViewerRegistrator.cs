/*
 * Writes statuses as general events, not tied to a container. Each add converts the message text,
 * or only the Message of an exception, with the converter. It then returns whatever the event
 * writer's AddCommonError or AddCommonWarning reports. Operation start and finish do nothing, so
 * the class keeps no state between calls.
 */
using System;
using Ellavan.Common.Sit.Converter;
using Ellavan.Common.Sit.OperationService.Keys;

namespace Ellavan.Common.Sit.Status.EventViewer
{
	/// <summary>
	/// Регистратор статусов в Event Viewer для операций, не относящихся к объекту
	/// </summary>
	internal class CommonEventViewerRegistrator : IStatusRegistrator
	{
		private readonly ISitEventWriter sitEventWriter;
		private readonly CommonOperationKey commonOperationKey;
		private readonly IConverter<string, string> messageConverter;

		public CommonEventViewerRegistrator(
			ISitEventWriter sitEventWriter, CommonOperationKey commonOperationKey, IConverter<string, string> messageConverter)
		{
            this.sitEventWriter = sitEventWriter ?? throw new ArgumentNullException(nameof(sitEventWriter));
            this.commonOperationKey = commonOperationKey ?? throw new ArgumentNullException(nameof(commonOperationKey));
            this.messageConverter = messageConverter ?? throw new ArgumentNullException(nameof(messageConverter));
		}

		public void NotifyOperationStarted()
		{
			// Событие Event Viewer не требует инициализации
		}

		public bool AddError(Exception exception)
        {
            // Only the Message goes to the converter; the exception's type and stack trace are not
            // written.
            return this.sitEventWriter.AddCommonError(this.messageConverter.Convert(exception.Message));
		}

		public bool AddError(string message)
        {
            return this.sitEventWriter.AddCommonError(this.messageConverter.Convert(message));
		}

		public bool AddWarning(Exception exception)
        {
            return this.sitEventWriter.AddCommonWarning(this.messageConverter.Convert(exception.Message));
		}

		public bool AddWarning(string message)
        {
            return this.sitEventWriter.AddCommonWarning(this.messageConverter.Convert(message));
		}

		public void NotifyOperationFinished()
		{
			// Событие Event Viewer не требует освобождения ресурсов
		}
	}
}
