/*
 * Writes the progress of the UI state-in-time command executor to the tracer. Start, success and
 * cancel entries name the command and its parameters id. A failure writes a fixed message. Every
 * entry, including the failure, is written at Info level. Its texts come from the same resource
 * group as the command handler tracer.
 */
using System;
using Ellavan.Common.Sit.Tracer;
using Ellavan.Common.Sit.UI.StateInTimeCommand.Executor;
using Ellavan.Common.Sit;

namespace Ellavan.Common.Sit.Manager.Log.Tracer
{
	internal class UIFacadeCommandExecutorLogTracer : ICommandExecutorLog
	{
	    /// <summary>
	    /// Injected through the constructor and used by every method. The class has no other state.
	    /// </summary>
	    private readonly ITracer tracer;


		public UIFacadeCommandExecutorLogTracer(ITracer tracer)
		{
		    this.tracer = tracer;
		}


		#region ICommandExecutorLog

		public void CommandExecutingStarted(Guid uiStateInTimeCommandParametersId, string uiStateInTimeCommandName)
		{
           
			// The command name is format argument 0 and the parameters id is argument 1, the
			// reverse of the method's parameter order.
			tracer.Info(string.Format(File.Log.Tracer.Manager.UIFacadeCommandHandlerLogTracer.UIStateInTimeCommandExecutingStarted, uiStateInTimeCommandName, uiStateInTimeCommandParametersId));
        }


		public void CommandExecutingSucceded(Guid uiStateInTimeCommandParametersId, string uiStateInTimeCommandName)
		{

			tracer.Info(string.Format(File.Log.Tracer.Manager.UIFacadeCommandHandlerLogTracer.UIStateInTimeCommandExecutingSucceded, uiStateInTimeCommandName, uiStateInTimeCommandParametersId));
        }


		/// <summary>
		/// Returns false on every call, after writing the fixed failure text at Info level.
		/// </summary>
		public bool CommandExecutingFailed(Exception exception)
		{
			tracer.Info(File.Log.Tracer.Manager.UIFacadeCommandHandlerLogTracer.UIStateInTimeCommandExecutingFailed);
			return false;
		}


		public void CommandExecutingCanceled(Guid uiStateInTimeCommandParametersId, string uiStateInTimeCommandName)
		{

			// Uses the same name-then-id argument order as the start and success entries.
			tracer.Info(string.Format(File.Log.Tracer.Manager.UIFacadeCommandHandlerLogTracer.UIStateInTimeCommandExecutingCanceled, uiStateInTimeCommandName, uiStateInTimeCommandParametersId));
        }

		#endregion
	}
}
