namespace Ellavan.Common.Sit.UI.StateInTimeCommand.Reader
{
	/// <summary>
	/// Lost from the decompiled tree; written from its implementers and callers (064, 060).
	/// </summary>
	public interface ICommandReader
	{
		CommandState ReadCommandState();
		IStateInTimeCommand ReadUpdateCommand();
	}
}
