/*
 * Sends usage frames through an IRequestProcessor: a frame is turned into a store request and
 * processed, and the request is disposed once the reply returns. Dispose releases the processor
 * only when disposeRequestProcessor is true and the processor implements IDisposable.
 */
namespace Ellavan.Auditing.Services.UsageStatistics
{
	using System;
	using Ellavan.AuditCore;

	public class AuditCoreSender : ISender<UsageActivityFrame, IACNode>, IDisposable
	{
		private bool disposeRequestProcessor;
		public AuditCoreSender(IRequestProcessor requestProcessor, bool disposeRequestProcessor = true)
		{
			this.requestProcessor = requestProcessor;
			this.disposeRequestProcessor = disposeRequestProcessor;
		}
	
		#region ISender Members

		public IACNode Send(UsageActivityFrame usageActivityFrame)
		{
			IACNode result;
			var storeRequestCreator = new StoreRequestCreator(ACNodeFactory.CreateNode);
			using (var request = storeRequestCreator.Create(usageActivityFrame))
			{
				// The reply is kept in result so the request can be disposed before returning.
				result = this.Send(request);
			}

			return result;
		}

		public IACNode Send(IACNode request)
		{
			return this.requestProcessor.ProcessRequest(request);
		}

		public void Dispose()
		{
			if (!this.disposeRequestProcessor) return;

			(this.requestProcessor as IDisposable)?.Dispose();
		}
		#endregion
		private readonly IRequestProcessor requestProcessor;
	}
}
