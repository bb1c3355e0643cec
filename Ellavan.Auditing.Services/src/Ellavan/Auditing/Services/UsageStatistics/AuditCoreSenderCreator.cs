/*
 * Builds senders over an AuditCore client opened for SendStatisticsNames.SendServiceId. The
 * counters sender wraps a usage sender, and by default the sender disposes that client.
 */
namespace Ellavan.Auditing.Services.UsageStatistics
{
	using Ellavan.AuditCore;

	public static class AuditCoreSenderCreator
	{
		#region Public Methods

		public static ISender<UsageActivityFrame, IACNode> CreateSender()
		{
			return new AuditCoreSender(CServiceClient.OpenACService(SendStatisticsNames.SendServiceId));
		}

		public static ISender<DataCollectorCountersFrame, IACNode> CreateDataCollectorCountersSender()
		{
			return new DataCollectorCountersSenderWrap(CreateSender());
		}
		#endregion
	}
}
