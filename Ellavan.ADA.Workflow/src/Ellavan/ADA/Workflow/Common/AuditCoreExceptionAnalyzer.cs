/*
 * Recognizes the one failure that retry backoff applies to: an Hrx whose ErrorCode equals
 * SupportedErrorCode. Any other exception type or code gives false, and null throws
 * ArgumentException.
 */
using System;
using Ellavan.AuditCore;

namespace Ellavan.ADA.Workflow.Common
{
    public sealed class AuditCoreExceptionAnalyzer
    {
        private const int SupportedErrorCode = -2147219709;

        public static bool SupportedException(Exception exception)
        {
            if (exception == null)
            {
                throw new ArgumentException(@"Exception can't be null.");
            }
            var hrx = exception as Hrx;
            if (hrx != null)
            {
                return hrx.ErrorCode == SupportedErrorCode;
            }
            return false;
        }
    }
}
