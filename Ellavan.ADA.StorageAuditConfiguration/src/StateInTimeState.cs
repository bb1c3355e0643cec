namespace Ellavan.ADA.StorageAuditConfiguration
{
	/// <summary>
	/// Every value needs an entry in the configurator's stateDictionary to be stored or read.
	/// </summary>
	public enum StateInTimeState
	{
		RunInProgress,
		StopInProgress,
		Completed,
		Failed,
		PartialCompleted,
		Stopped,
		// The names the state-in-time service (024) gives the same states: a run in progress, a
		// synchronized (working) state, a cancelled run and one that stopped part way.
		InProgress = RunInProgress,
		Working = Completed,
		Cancelled = Stopped,
		Interrupted = PartialCompleted,
	}
}
