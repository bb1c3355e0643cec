/*
 * Classifies AuditCore exceptions: SupportedException returns true only for an Hrx carrying the
 * quota error code, returns false for any other exception, and throws ArgumentException on null.
 */
using System;

namespace Ellavan.Auditing.Workflow
{
    using AuditCore;

    /// <summary>
    /// Provide pattered matching for exceptions raised by the AuditCore.
    /// </summary>
    public sealed class AuditCoreExceptionAnalyzer
    {
        /// <summary>
        /// unchecked is needed because 0x80040703 exceeds int.MaxValue; the cast yields the
        /// negative int value.
        /// </summary>
        private const int NotSufficientQuotaErrorCode = unchecked((int)0x80040703);

        public static bool SupportedException(Exception exception)
        {
            if (exception == null)
            {
                throw new ArgumentException("The exception to analyze is not specified.");
            }

            var hrx = exception as Hrx;
            if (hrx != null)
            {
                return hrx.ErrorCode == NotSufficientQuotaErrorCode;
            }

            return false;
        }
    }
}
