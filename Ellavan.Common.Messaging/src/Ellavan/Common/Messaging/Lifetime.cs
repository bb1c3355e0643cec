namespace Ellavan.Common.Messaging
{
	/// <summary>
	/// How long a registered instance lives.
	/// </summary>
	public enum Lifetime
	{
		Singleton,
		Scoped,
		// Named by CommandSession.IsAlive and by the handlers in 101 and 106. A Command handler
		// serves one command; the others stay alive for the next pages of their session.
		Command,
		Transient,
		Short,
		User
	}
}
