using System;
using Ellavan.Common.Sit.Cancellation;
using Ellavan.Common.Sit.Keys;

namespace Ellavan.Common.Sit.UI.StateInTimeCommand.Executor
{
	/// <summary>
	/// Lost from the decompiled tree; written from its implementers and callers (064, 060).
	/// A failure returns whether it counts (true sets the error flag of the command).
	/// </summary>
	public interface ICommandExecutorLog
	{
		void CommandExecutingStarted(Guid commandKey, string commandInfo);
		void CommandExecutingSucceded(Guid commandKey, string commandInfo);
		bool CommandExecutingFailed(Exception exception);
		void CommandExecutingCanceled(Guid commandKey, string commandInfo);
	}

	/// <summary>
	/// Lost from the decompiled tree; written from its implementers and callers (064, 060).
	/// </summary>
	public interface IHistoricalSessionUploadRemoveLog
	{
		void RemovingHistoricalSessionStarted(ContainerKey containerKey, DateTime when);
		void RemovingHistoricalSessionSucceded(ContainerKey containerKey, DateTime when);
		bool RemoveHistoricalSessionFailed(ContainerKey containerKey, DateTime when, Exception e);
		void UploadingHistoricalSessionStarted(ContainerKey containerKey, DateTime when);
		void UploadingHistoricalSessionSucceded(ContainerKey containerKey, DateTime when);
		bool UploadingHistoricalSessionFailed(ContainerKey containerKey, DateTime when, Exception e);
		bool UploadingItemHistoricalSessionFailed(ItemKey suppressDataStorageKey, DateTime when, StatusLevel status, Exception exception);
	}

	/// <summary>
	/// Lost from the decompiled tree; written from its implementers and callers (064, 060).
	/// </summary>
	public interface ICommandExecutor
	{
		event Action<Guid> OnStartingCommandExecution;
		event Action<string> OnCompletedCommand;
		event Action OnStoppedCommand;
		event Action<string> OnFailedCommandExecution;
		event Action OnFinishedCommandExecution;
		Action<ContainerKey, DateTime, ICancellationToken> OnHistoricalSessionRemoveHandler { get; set; }
		Action<ContainerKey, DateTime, Action<ItemKey, DateTime, StatusLevel, Exception>, ICancellationToken> OnHistoricalSessionUploadHandler { get; set; }
		void Execute(IStateInTimeCommand command, ICancellationTokenSource cancellationTokenSource);
	}

	/// <summary>
	/// Lost from the decompiled tree; written from its implementers and callers (064, 060).
	/// Flags of what went wrong while a command uploaded or removed historical sessions.
	/// </summary>
	[Flags]
	public enum UploadRemoveHistoricalSessionErrorLevel
	{
		None = 0,
		CommonWarning = 1,
		CommonError = 2,
		ContainerWarning = 4,
		ContainerError = 8,
		ItemWarning = 16,
		ItemError = 32
	}
}
