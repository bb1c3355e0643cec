/*
 * Maintainer that never invokes the action but always reports true, as if maintenance had run.
 */
using System;

namespace Ellavan.Spa.Common.Sit.Database.DatabaseMaintainer
{
    class FakeDatabaseMaintainer : IDatabaseMaintainer
    {
        public bool ExecuteIfTimeExceed(string key, DbKey dbKey, TimeSpan connectionPeriod, Action action)
        {
            return true;
        }
    }
}
