/*
 * Sends each error or warning first to the event writer as a general event with converted text,
 * then to a second status registrator with the original exception or message. The second step runs
 * only when the writer returns true, because && short-circuits. A refused event therefore also
 * keeps the status out of the inner registrator, and the result is true only if both accept it.
 * Operation start and finish go to the inner registrator alone.
 */
using System;
using Ellavan.Common.Sit.Converter;
using Ellavan.Common.Sit.OperationService.Keys;

namespace Ellavan.Common.Sit.Status.EventViewer
{
	/// <summary>
	/// Регистратор статусов в Event Viewer для операций, не относящихся к объекту и с помощью статуса
	/// </summary>
	internal class CommonEventViewerRegistratorWithStatus : IStatusRegistrator
	{
		private readonly ISitEventWriter sitEventWriter;
		private readonly IStatusRegistrator statusRegistrator;
        private readonly CommonOperationKey commonOperationKey;
		private readonly IConverter<string, string> messageConverter;

		public CommonEventViewerRegistratorWithStatus(
			ISitEventWriter sitEventWriter, IStatusRegistrator statusRegistrator, CommonOperationKey commonOperationKey, IConverter<string, string> messageConverter)
		{
            this.sitEventWriter = sitEventWriter ?? throw new ArgumentNullException(nameof(sitEventWriter));
			this.statusRegistrator = statusRegistrator ?? throw new ArgumentNullException(nameof(statusRegistrator));
            this.commonOperationKey = commonOperationKey ?? throw new ArgumentNullException(nameof(commonOperationKey));
            this.messageConverter = messageConverter ?? throw new ArgumentNullException(nameof(messageConverter));
		}

		public void NotifyOperationStarted()
		{
			this.statusRegistrator.NotifyOperationStarted();
		}

		public bool AddError(Exception exception)
		{
            // The inner registrator receives the unconverted exception, so it sees the whole
            // object rather than the converted text.
            return this.sitEventWriter.AddCommonError(this.messageConverter.Convert(exception.Message))
					&& this.statusRegistrator.AddError(exception);
		}

		public bool AddError(string message)
		{
            return this.sitEventWriter.AddCommonError(this.messageConverter.Convert(message))
					&& this.statusRegistrator.AddError(message);
		}

		public bool AddWarning(Exception exception)
		{
            return this.sitEventWriter.AddCommonWarning(this.messageConverter.Convert(exception.Message))
					&& this.statusRegistrator.AddWarning(exception);
		}

		public bool AddWarning(string message)
		{
            return this.sitEventWriter.AddCommonWarning(this.messageConverter.Convert(message))
					&& this.statusRegistrator.AddWarning(message);
		}

		public void NotifyOperationFinished()
		{
			this.statusRegistrator.NotifyOperationFinished();
		}
	}
}
