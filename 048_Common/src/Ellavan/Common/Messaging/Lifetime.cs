namespace Ellavan.Common.Messaging
{
	/// <summary>
	/// How long a registered instance lives.
	/// </summary>
	public enum Lifetime
	{
		Singleton,
		Scoped
	}
}
