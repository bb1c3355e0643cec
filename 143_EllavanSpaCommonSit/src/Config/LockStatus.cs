namespace Ellavan.Spa.Common.Sit.Config
{
	/// <summary>
	/// Kind of lock in effect. NoLock is value 0, the enum's default.
	/// </summary>
	internal enum LockStatus
	{
		NoLock,
		MonitorLock,
		MutextLock
	}
}
