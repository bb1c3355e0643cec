/*
 * Classifies an exception by whether it is an Hrx carrying one of a few fixed error codes; a null
 * or any other exception gives false.
 */
using Ellavan.AuditCore;
using System;

namespace Ellavan.Spa.Common.Core
{
    public static class CoreUtils
    {
        public static bool IsCoreServiceUnavailableError(Exception ex)
        {
            return
                ex is Hrx &&
                (((Hrx)ex).ErrorCode == -2147219963 ||
                ((Hrx)ex).ErrorCode == -2147220221);
        }

        public static bool IsCoreServiceBusyError(Exception ex)
        {
            return ex is Hrx && ((Hrx)ex).ErrorCode == -2147219709;
        }
    }
}
