/*
 * Contract for running a maintenance task keyed by context, database key and interval.
 */
using System;
using Ellavan.Common.Sit.Database;

internal interface IMaintenanceTaskRunner
{
    bool TryRunMaintenanceTask(string dbTaskContext, DbKey dbKey, TimeSpan interval, Action task);
}
