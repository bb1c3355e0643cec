/*
 * Declares internal contracts for the workflow: a filter that decides whether a snapshot is
 * uploaded and builds its uploader context, step-wise enumerators that can be reset and refreshed,
 * typed enumerable sources, a read-context source tied to a snapshot time, and a holder for a risk
 * calculation with its batch size and enabled flag.
 */
using System;

using Ellavan.ADA.Common;
using Ellavan.ADA.Common.ActiveDirectory;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.ADA.SitServiceWorkflow.DataRiskAssessment;
using Ellavan.Common.StateInTimeUpload;

internal interface ISnapshotUploadFilter
{
	bool ShouldUpload(SnapshotInformation snapshotInformation);

	ISnapshotUploaderContext CreateUploaderContext(SnapshotInformation snapshotInformation, DomainSnapshot domainSnapshot);
}

/// <summary>
/// Joins stepping and reloading; the typed Current below hides the object-returning Current of
/// IStepEnumerator.
/// </summary>
internal interface ICurrentEnumerator<T> : IStepEnumerator, IReloadable
{
	[System.Runtime.CompilerServices.SpecialName]
	new T Current();
}

internal interface IEnumeratorProvider
{
	IStepEnumerator GetStepEnumerator();
}

internal interface IStepEnumerator
{
	bool MoveNext();

	object Current();

	void Reset();
}

internal interface IReloadable
{
	void Refresh();
}

internal interface IReadContextSource
{
	IReadContextHandler GetReadContextHandler();

	void SetSnapshotTime(DateTime snapshotTime);
}

internal interface IEnumerableSource<T> : IEnumeratorProvider
{
	ICurrentEnumerator<T> GetEnumerator();
}

internal interface IRiskCalculationHolder
{
	int TransactionBatchSize();

	bool IsEnabled();

	Calculation RiskCalculation();
}
