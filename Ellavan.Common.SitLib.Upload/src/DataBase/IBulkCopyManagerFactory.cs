/*
 * Builds an IBulkCopyManager from two timeouts, a constraint-check mode, an Action<Action> named
 * iicp and a trace logger.
 */
using System;
using Ellavan.Common.SitLib.Utils;

namespace Ellavan.Common.SitLib.Upload.DataBase
{
    public interface IBulkCopyManagerFactory
    {
        IBulkCopyManager Create(int connectionTimeout, int operationTimeout, ConstraintCheck cc, Action<Action> iicp, ITraceLogger trace);
    }
}
