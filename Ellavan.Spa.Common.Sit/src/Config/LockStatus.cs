namespace Ellavan.Spa.Common.Sit.Config
{
	/// <summary>
	/// Kind of lock in effect. NoLock is value 0, the enum's default.
	/// </summary>
	internal enum LockStatus
	{
		NoLock,
		MonitorLock,
		MutextLock,
		// The SharePoint Online container's (126) names for the locks above.
		Idle = NoLock,
		Locked = MonitorLock,
		Instance = MutextLock,
		// 126's common configuration default: no lock (the enum's default).
		Default = NoLock
	}
}
