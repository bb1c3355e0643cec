namespace Ellavan.Powershell
{
	/// <summary>
	/// Current connection state
	/// </summary>
	public enum PowershellConnectionState
	{
		/// <summary>
		/// Zero is Closed, so a default-initialized value reads as closed.
		/// </summary>
		Closed = 0,
		Open = 1
	}
}
