using Ellavan.O365.Extensions;

namespace Ellavan.O365.Spa.Sit.Collect.Common
{
    /// <summary>
    /// Helper for execution requests
    /// </summary>
    internal static class RequestExceptionHelper
    {
        /// <summary>
        /// Authorization error code
        /// </summary>
        private static bool IsRequestForbidden(long exceptionResult)
        {
            // The code is compared as a signed 64-bit value, so an HRESULT has to arrive
            // sign-extended (negative) to match here.
            return exceptionResult == -2147024891;
        }

        /// <summary>
        /// Unknown error code
        /// </summary>
        private static bool IsRequestUnknownError(long exceptionResult)
        {
            return exceptionResult == -1;
        }

        /// <summary>
        /// Tenant have too much data
        /// </summary>
        private static bool HaveTooMuchTeam(long exceptionResult, string message)
        {
            return exceptionResult == -2146232832 && message == ErrorConsts.SPRequestLimitExceededExceptionTypeName;
        }

        /// <summary>
        /// Throws exceptions according to error code mapping
        /// </summary>
        /// <exception cref="RequestException"></exception>
        /// <exception cref="RequestAccessDeniedException"></exception>
        /// <exception cref="RequestUnknownErrorException"></exception>
        /// <exception cref="RequestUsesTooManyResourcesException"></exception>
        public static void ThrowRequestException(string message, long exceptionResult, string exceptionMessage)
        {
            // The checks run in order and the first match throws. A code that matches none of them
            // falls through to the generic RequestException at the end.
            if (IsRequestForbidden(exceptionResult))
            {
                throw new RequestAccessDeniedException(message, exceptionResult, exceptionMessage);
            }

            if (IsRequestUnknownError(exceptionResult))
            {
                throw new RequestUnknownErrorException(message, exceptionResult, exceptionMessage);
            }

            // This match needs both the code and the exact message text. The same code with any
            // other message, a different case, or a null message gets the generic exception.
            if (HaveTooMuchTeam(exceptionResult, exceptionMessage))
            {
                throw new RequestUsesTooManyResourcesException(message, exceptionResult, exceptionMessage);
            }

            // Reached for every code not mapped above. This method never returns normally.
            throw new RequestException(message, exceptionResult, exceptionMessage);
        }
    }
}
