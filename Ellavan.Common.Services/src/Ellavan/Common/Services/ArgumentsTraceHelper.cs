/*
 * Writes command-line arguments to trace listeners as one informational message, joined by a
 * looked-up separator; a null array gets a separate fixed message instead.
 */
using System.Diagnostics;

namespace Ellavan.Common.Services
{
    public class ArgumentsTraceHelper
    {
        public static void TraceArguments(string[] args)
        {
            if (args != null)
            {
                Trace.TraceInformation(StringLookup.GetString(-1813146286), string.Join(StringLookup.GetString(-1813146241), args));
            }
            else
            {
                Trace.TraceInformation(StringLookup.GetString(-1813146252));
            }
        }
    }
}
