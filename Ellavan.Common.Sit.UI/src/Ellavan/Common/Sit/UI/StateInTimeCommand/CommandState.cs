namespace Ellavan.Common.Sit.UI.StateInTimeCommand
{
	/// <summary>
	/// Lost from the decompiled tree; written from its implementers and callers (064, 060).
	/// The state of the UI command, stored by name in the configuration store.
	/// </summary>
	public enum CommandState
	{
		None,
		RunInProgress,
		StopInProgress,
		Completed,
		Failed,
		Stopped
	}
}
