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
	}
}
