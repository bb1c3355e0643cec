/*
 * Runs a delegate with up to three arguments while an IImpersonator is active. Every overload
 * calls Impersonate, runs the delegate inside try, and calls Undo in finally, so the identity is
 * reverted whether the delegate returns or throws. The Func overloads pass back the delegate's
 * result.
 */
using System;

namespace Ellavan.Common.Services.Impersonation
{
	public static class ImpersonatorInvoker
	{
        public static void Impersonate(Action action, IImpersonator impersonator)
        {
            // Impersonate sits outside the try: if it throws, the action is not run and Undo is
            // not called.
            impersonator.Impersonate();
            try
            {
                action.Invoke();
            }
            finally
            {
                // Undo runs even when the action throws; an exception from Undo itself replaces
                // the action's exception.
                impersonator.Undo();
            }
        }

        public static void Impersonate<T>(Action<T> action, T arg, IImpersonator impersonator)
        {
            impersonator.Impersonate();
            try
            {
                action.Invoke(arg);
            }
            finally
            {
                impersonator.Undo();
            }
        }

        public static void Impersonate<T1, T2>(Action<T1, T2> action, T1 arg1, T2 arg2, IImpersonator impersonator)
        {
            impersonator.Impersonate();
            try
            {
                action.Invoke(arg1, arg2);
            }
            finally
            {
                impersonator.Undo();
            }
        }


        public static void Impersonate<T1, T2, T3>(Action<T1, T2, T3> action, T1 arg1, T2 arg2, T3 arg3, IImpersonator impersonator)
        {
            impersonator.Impersonate();
            try
            {
                action.Invoke(arg1, arg2, arg3);
            }
            finally
            {
                impersonator.Undo();
            }
        }

        public static TResult Impersonate<TResult>(Func<TResult> func, IImpersonator impersonator)
        {
            // The default value is only a placeholder: if func throws, the exception propagates
            // and nothing is returned.
            TResult result = default(TResult);
            impersonator.Impersonate();
            try
            {
                result = func.Invoke();
            }
            finally
            {
                impersonator.Undo();
            }

            return result;
        }

        public static TResult Impersonate<T, TResult>(Func<T, TResult> func, T arg, IImpersonator impersonator)
        {
            TResult result = default(TResult);
            impersonator.Impersonate();
            try
            {
                result = func.Invoke(arg);
            }
            finally
            {
                impersonator.Undo();
            }

            return result;
        }

        public static TResult Impersonate<T1, T2, TResult>(Func<T1, T2, TResult> func, T1 arg1, T2 arg2, IImpersonator impersonator)
        {
            TResult result = default(TResult);
            impersonator.Impersonate();
            try
            {
                result = func.Invoke(arg1, arg2);
            }
            finally
            {
                impersonator.Undo();
            }

            return result;
        }


        /// <summary>
        /// A null impersonator means the action runs under the caller's current identity; the other
        /// overloads would throw NullReferenceException on null.
        /// </summary>
        public static void TryImpersonate(Action action, IImpersonator impersonator)
        {
            if (impersonator != null)
                Impersonate(action, impersonator);
            else
                action.Invoke();
        }
    }
}
