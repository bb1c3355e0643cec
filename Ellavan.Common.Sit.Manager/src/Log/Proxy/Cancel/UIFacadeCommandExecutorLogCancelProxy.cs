#region Using

using System;

using Ellavan.Common.Sit.UI.StateInTimeCommand.Executor;

#endregion

namespace Ellavan.Common.Sit.Manager.Log.Proxy.Cancel
{
	/// <summary>
	/// The UI facade command executor log cancel proxy.
	/// </summary>
	internal class UIFacadeCommandExecutorLogCancelProxy
		: ICommandExecutorLog
	{
		#region Fields

		/// <summary>
		/// The target.
		/// </summary>
		private readonly ICommandExecutorLog target;

		#endregion

		#region Constructors and destructors

		/// <summary>
		/// Initializes a new instance of the <see cref="UIFacadeCommandExecutorLogCancelProxy"/> class.
		/// </summary>
		/// <param name="target">The target.</param>
		/// <exception cref="System.ArgumentNullException">Target could not be null.</exception>
		public UIFacadeCommandExecutorLogCancelProxy(ICommandExecutorLog target)
		{
			// The target is checked at construction, so every relay call can use it without a null
			// check.
			this.target = target ?? throw new ArgumentNullException(nameof(target));
		}

		#endregion

		#region Implementation of ICommandExecutorLog

		/// <summary>
		/// Commands the executing started.
		/// </summary>
		/// <param name="commandId">The command ID.</param>
		/// <param name="description">The description.</param>
		public void CommandExecutingStarted(Guid commandId, string description)
		{
			this.target.CommandExecutingStarted(commandId, description);
		}

		/// <summary>
		/// Commands the executing succeded.
		/// </summary>
		/// <param name="commandId">The command ID.</param>
		/// <param name="description">The description.</param>
		public void CommandExecutingSucceded(Guid commandId, string description)
		{
			this.target.CommandExecutingSucceded(commandId, description);
		}

		/// <summary>
		/// Commands the executing failed.
		/// </summary>
		/// <param name="exception">The exception.</param>
		/// <returns>
		/// The <see cref="bool" />.
		/// </returns>
		public bool CommandExecutingFailed(Exception exception)
		{
			// A cancellation is thrown before the target can report whether it handled the
			// failure, so no bool is returned for it.
			if (exception is OperationCanceledException)
			{
				throw new OperationCanceledException(null, exception);
			}
			// For other failures, the target's bool result is returned to the caller unchanged.
			return this.target.CommandExecutingFailed(exception);
		}

		/// <summary>
		/// Commands the executing canceled.
		/// </summary>
		/// <param name="commandId">The command ID.</param>
		/// <param name="description">The description.</param>
		public void CommandExecutingCanceled(Guid commandId, string description)
		{
			// Cancellation already reported as an event is only forwarded; rethrowing happens only
			// when it arrives as a failure.
			this.target.CommandExecutingCanceled(commandId, description);
		}

		#endregion
	}
}
