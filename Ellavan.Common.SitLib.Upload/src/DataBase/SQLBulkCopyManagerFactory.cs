/*
 * Creates a new SQLBulkCopyManager on each call, passing timeouts, constraint-check mode, the iicp
 * wrapper and the trace logger unchanged to its five-argument constructor.
 */
using Ellavan.Common.SitLib.Utils;
using System;

namespace Ellavan.Common.SitLib.Upload.DataBase
{
    /// <summary>
    /// Фабрика объектов SQLBulkCopyManager
    /// </summary>
    public class SQLBulkCopyManagerFactory : IBulkCopyManagerFactory
    {
        public IBulkCopyManager Create(int connectionTimeout, int operationTimeout, ConstraintCheck cc,
            Action<Action> iicp,ITraceLogger trace)
        {
            return new SQLBulkCopyManager(connectionTimeout, operationTimeout, cc, iicp, trace);
        }
    }
}
