/*
 * Turns the expired historical session cleanup service's log calls into tracer entries at three
 * levels. A failed removal is written as Error with the exception, a successful one as Info with
 * the session key, and the expiry calculation as Debug. The tracer and the shared
 * operation-service messages come from the inherited base class.
 */
using System;
using Ellavan.Common.Sit.Manager.OperationService.Container;
using Ellavan.Common.Sit.OperationService;
using Ellavan.Common.Sit.Sessions.ContainerSessions;
using Ellavan.Common.Sit;

namespace Ellavan.Common.Sit.Manager.Log.Tracer
{
	internal class RemoveExpiredHistoricalSessionsServiceLogTracer : OperationServiceCoreLogTracer, RemoveExpiredHistoricalSessionsService.ILog, OperationServiceCore.ILog
	{
		public RemoveExpiredHistoricalSessionsServiceLogTracer(Ellavan.Common.Sit.Tracer.ITracer tracer)
			: base(tracer)
		{
		}

		public void RemoveExpiredHistoricalSessionFailed(SessionKey sessionKey, Exception exception)
		{
			tracer.Error(string.Format(File.Log.Tracer.Manager.RemoveExpiredHistoricalSessionsServiceLogTracer.RemoveExpiredHistoricalSessionFailed, sessionKey, Environment.NewLine, exception));
		}

		public void RemoveExpiredHistoricalSessionSucceeded(SessionKey sessionKey)
		{
			// Only the session key is passed here, so the success text has a single format item.
			tracer.Info(string.Format(File.Log.Tracer.Manager.RemoveExpiredHistoricalSessionsServiceLogTracer.RemoveExpiredHistoricalSessionSucceeded, sessionKey));
		}

		public void TraceCalculationOfExpiredHistoricalSession(SessionKey sessionKey, bool limitIsExpired, int daysExpired, int days)
		{
			// Joins two resource formats with no separator added between them. The first takes the
			// session key and limitIsExpired, the second takes daysExpired and days. For example,
			// (key, true, 40, 30) fills the first with key and True and the second with 40 and 30.
			tracer.Debug(string.Format(File.Log.Tracer.Manager.RemoveExpiredHistoricalSessionsServiceLogTracer.TraceCalculationOfExpiredHistoricalSession, sessionKey, limitIsExpired) + string.Format(File.Log.Tracer.Manager.RemoveExpiredHistoricalSessionsServiceLogTracer.TraceCalculationOfExpiredHistoricalSessionDetails, daysExpired, days));
	    }
	}
}
