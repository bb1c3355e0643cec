using System;
using Ellavan.Common.Logger.ObjectModel;

/// <summary>
/// Written for the build from RepositoryTraceListener's calls: the store a listener writes to.
/// CurrentState is compared with the backup trigger; Retention gets the retention trigger.
/// </summary>
internal interface IRepository<T0, T1> : IDisposable
{
	T0 CurrentState { get; }

	void Backup();

	void Retention(T1 retentionTrigger);

	void Write(TraceSourceId source, string message);
}
