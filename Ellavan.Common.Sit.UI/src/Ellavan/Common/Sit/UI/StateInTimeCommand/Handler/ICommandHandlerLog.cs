using System;

namespace Ellavan.Common.Sit.UI.StateInTimeCommand.Handler
{
	/// <summary>
	/// Lost from the decompiled tree; written from its implementers and callers (064, 060).
	/// </summary>
	public interface ICommandHandlerLog
	{
		void CommandHandlingStarted();
		void CommandHandlingSucceded(Guid commandKey, string commandInfo);
		void CommandHandlingFailed(Exception exception);
		void CommandHandlingCanceled();
	}

	/// <summary>
	/// Lost from the decompiled tree; written from its implementers and callers (064, 060).
	/// </summary>
	public interface IStateInTimeCommandHandler
	{
		event Action<IStateInTimeCommand> NewCommandEvent;
	}
}
