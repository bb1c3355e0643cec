/*
 * Reports the UI facade's status time update to the tracer. Started, succeeded and canceled each
 * write a fixed Info text with no arguments. A failure writes an Error entry carrying the
 * exception.
 */
using System;
using Ellavan.Common.Sit.Tracer;
using Ellavan.Common.Sit.UI.StateInTimeCommand.Writer;
using Ellavan.Common.Sit;

namespace Ellavan.Common.Sit.Manager.Log.Tracer
{
	internal class UIFacadeUpdateStatusDateTimeLogTracer : IUpdateStatusDateTimeLog
	{
		private readonly ITracer tracer;


		public UIFacadeUpdateStatusDateTimeLogTracer(ITracer tracer)
		{
			this.tracer = tracer;
		}


		#region IUpdateStatusDateTimeLog

		public void UpdatingStatusDateTimeFailed(Exception exception)
		{
			// With no key or time passed, Environment.NewLine is format argument 0 and the
			// exception argument 1.
			tracer.Error(string.Format(File.Log.Tracer.Manager.UIFacadeUpdateStatusDateTimeLogTracer.UpdatingStatusDateTimeFailed, Environment.NewLine, exception));
		}


		public void UpdatingStatusDateTimeStarted()
		{
			tracer.Info(File.Log.Tracer.Manager.UIFacadeUpdateStatusDateTimeLogTracer.UpdatingStatusDateTimeStarted);
		}


		public void UpdatingStatusDateTimeSucceded()
		{
			tracer.Info(File.Log.Tracer.Manager.UIFacadeUpdateStatusDateTimeLogTracer.UpdatingStatusDateTimeSucceded);
		}


		public void UpdatingStatusDateTimeCanceled()
		{
			tracer.Info(File.Log.Tracer.Manager.UIFacadeUpdateStatusDateTimeLogTracer.UpdatingStatusDateTimeCanceled);
		}


	    #endregion
	}
}
