/*
 * Declares a maintainer that runs a named action for a database scope only when a given time
 * period is exceeded.
 */
namespace Ellavan.Spa.Common.Sit.Database.DatabaseMaintainer
{
    using System;
    
    internal interface IDatabaseMaintainer
    {
        bool ExecuteIfTimeExceed(string actionName, DbKey scopeKey, TimeSpan executionPeriod, Action action);
    }
}
