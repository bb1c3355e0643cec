/*
 * Runs one unit of work through a synchronized executor that a subclass supplies, and sends any
 * failure to the subclass's error logger before rethrowing it.
 */
using System;
using System.Diagnostics;

namespace Ellavan.Auditing.Workflow
{
    public abstract class ScopeItemWorkflowExecutionManager : IExecutionManager
    {
        public void Execute()
        {
            Ellavan.Common.Services.Threading.SynchronizedExecutor itemSync = null;
            try
            {
                itemSync = CreateExecutor();
                // A null executor means nothing runs and no error is raised.
                if (itemSync != null)
                {
                    itemSync.Enter();
                    itemSync.Excecute();
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("ScopeItemWorkflowExecutionManager:\r\n{0}",ex);
                LogError(ex);
                // A bare throw rethrows with the original stack trace.
                throw;
            }
            finally
            {
                // Leave runs whenever an executor was created, even if Enter itself threw.
                if (itemSync != null)
                    itemSync.Leave();
            }
        }

        protected abstract Ellavan.Common.Services.Threading.SynchronizedExecutor CreateExecutor();

        protected abstract void LogError( Exception e );
    }
}
