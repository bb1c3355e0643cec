/*
 * Routes verbose messages to a per-thread collector in the VERBOSE_COLLECTORS named data slot when
 * one is set, and otherwise to the static OnMessageLogged event, never to both.
 */
using System;
using System.Threading;

namespace Ellavan.Common.SitLib.Management.Utils
{
    public static class VerboseTracer
    {
        public static event Action<string> OnMessageLogged;

        public static void Trace(string message)
        {
            Action<string> logAction = (Thread.GetData(Thread.GetNamedDataSlot("VERBOSE_COLLECTORS")) as Action<string>);
            if (logAction != null)
            {
                logAction.Invoke(message);
            }
            else
            {
                OnMessageLogged?.Invoke(message);
            }
        }
    }
}
