/*
 * Runs a handler so that a failure ends the process with exit code 1 after tracing the error. Both
 * Run overloads subscribe to the domain's unhandled-exception event and also catch exceptions
 * thrown by the handler itself. The overload taking Arguments also exits with 1 when the command
 * line cannot be parsed.
 */
using System;
using System.Diagnostics;

namespace Ellavan.Auditing.Services
{
    public class EntryPoint
    {
        static void OnCurrentDomainUnhandledException(object sender,
            UnhandledExceptionEventArgs ea)
        {
            Trace.TraceError("Critical exception: {0}", ea.ExceptionObject);
            Environment.Exit(1);
        }

        public void Run(string[] args, Action<Arguments> handler)
        {
            Exception lastSystemError = null;
            // Covers exceptions that escape outside this try block, for example on other threads;
            // they are traced and the process exits with 1.
            AppDomain.CurrentDomain.UnhandledException
                += OnCurrentDomainUnhandledException;

            try
            {
                Arguments args1;
                // A parse failure exits before the handler runs, so the handler never receives an
                // unparsed argument set.
                if (!Arguments.TryParse(args, out args1))
                    Environment.Exit(1);

                handler(args1);
            }
            catch (Exception ex)
            {
                lastSystemError = ex;
                Trace.TraceError("Critical exception: {0}", lastSystemError);
                Environment.Exit(1);
            }
        }

        public void Run(string[] args, Action handler)
        {
            Exception lastSystemError = null;
            AppDomain.CurrentDomain.UnhandledException
                += OnCurrentDomainUnhandledException;

            try
            {
                handler();
            }
            catch (Exception ex)
            {
                lastSystemError = ex;
                Trace.TraceError("Critical exception: {0}", lastSystemError);
                int exitCode = 1;
                Environment.Exit(exitCode);
            }
        }
    }
}
