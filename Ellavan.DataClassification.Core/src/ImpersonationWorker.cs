/*
 * Runs a delegate under an impersonator built from the connection's user ID, password and
 * integrated-security flag, with the call wrapped in a using block over the impersonator's
 * Impersonate and Undo methods.
 */
using Ellavan.CommonAPI.Common;
using System;
using Ellavan.Common.Services.Impersonation;

namespace Ellavan.DataClassification.Core
{
   
    public static class ImpersonationWorker
    {
        public static void DoWork(Connection connection, Action action)
        {
            // A new impersonator is created on every call, so nothing is shared between
            // invocations.
            var impersonator = ImpersonationFactory.CreateImpersonator(connection.UserID, connection.Password, connection.IntegratedSecurity);
            using (new AcquiredFuncInvocation(impersonator.Impersonate, impersonator.Undo))
            {
                action();
            }
        }

        public static TResult DoWork<TResult>(Connection connection, Func<TResult> action)
        {
            var impersonator = ImpersonationFactory.CreateImpersonator(connection.UserID, connection.Password, connection.IntegratedSecurity);
            using (new AcquiredFuncInvocation(impersonator.Impersonate, impersonator.Undo))
            {
                return action();
            }
        }
    }
}
