using System;

/// <summary>
/// A check that steps once: MoveNext returns false when the run must be skipped. The checks are used
/// in a using block, so they release what they hold on Dispose (DataClassificationStatusCheck,
/// SingleInstanceGuard2, CompositeCheck, RiskInsightManager.CreateAgent).
/// </summary>
internal interface IDisposableCursor : IDisposable
{
    bool MoveNext();
}
