/*
 * Writes the UI state-in-time command handler's lifecycle to the tracer. Start and cancel write
 * fixed Info texts with no arguments. Success names the command and its parameters id. Failure
 * writes an Error entry with the exception. Unlike the executor tracer, none of these methods
 * returns a value.
 */
using System;
using Ellavan.Common.Sit.Tracer;
using Ellavan.Common.Sit.UI.StateInTimeCommand.Handler;
using Ellavan.Common.Sit;

namespace Ellavan.Common.Sit.Manager.Log.Tracer
{
	internal class UIFacadeCommandHandlerLogTracer : ICommandHandlerLog
	{
		private readonly ITracer tracer;


		public UIFacadeCommandHandlerLogTracer(ITracer tracer)
		{
			this.tracer = tracer;
		}


		#region ICommandHandlerLog

		public void CommandHandlingStarted()
		{
			tracer.Info(File.Log.Tracer.Manager.UIFacadeCommandHandlerLogTracer.UIStateInTimeCommandHandlingStarted);
		}


		public void CommandHandlingSucceded(Guid uiStateInTimeCommandParametersId, string uiStateInTimeCommandName)
		{
            
			// The name comes before the id in the format arguments, matching the executor's
			// messages from the same resource group.
			tracer.Info(string.Format(File.Log.Tracer.Manager.UIFacadeCommandHandlerLogTracer.UIStateInTimeCommandHandlingSucceded, uiStateInTimeCommandName, uiStateInTimeCommandParametersId));
        }


		public void CommandHandlingFailed(Exception exception)
		{
			// The line break and the exception are the only format arguments, 0 and 1.
			tracer.Error(string.Format(File.Log.Tracer.Manager.UIFacadeCommandHandlerLogTracer.UIStateInTimeCommandHandlingFailed, Environment.NewLine, exception));
		}


		public void CommandHandlingCanceled()
		{
			tracer.Info(File.Log.Tracer.Manager.UIFacadeCommandHandlerLogTracer.UIStateInTimeCommandHandlingCanceled);
		}


	    #endregion
	}
}
