using System;

namespace Ellavan.Common.Sit.UI.StateInTimeCommand.Writer
{
	/// <summary>
	/// Lost from the decompiled tree; written from its implementers and callers (064, 060).
	/// </summary>
	public interface IUpdateStatusDateTimeLog
	{
		void UpdatingStatusDateTimeStarted();
		void UpdatingStatusDateTimeSucceded();
		void UpdatingStatusDateTimeFailed(Exception e);
		void UpdatingStatusDateTimeCanceled();
	}

	/// <summary>
	/// Lost from the decompiled tree; written from its implementers and callers (064, 060).
	/// </summary>
	public interface ICommandStateWriter
	{
		void ResetPreviousCommandIfNeeded(CommandState commandState);
		void CommandStarted(Guid commandGuid);
		void CommandCompleted(string description);
		void CommandFailed(string description);
		void CommandStopped();
	}
}
