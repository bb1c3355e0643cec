/*
 * Tells whether an exception, once unwrapped from its async wrapper, is a WebException whose HTTP
 * response has a status code in the given list. The not-found check is the same test with 404
 * alone. Any other exception, or a non-HTTP response, gives false.
 */
using System.Collections.Generic;
using System.Net;
using Ellavan.Common.SitLib.AsyncUtil;

namespace Ellavan.O365.Spa.AzureApi
{
    public static class HttpStatusCodeHandler
    {
        public static bool CheckResourceNotFoundError(System.Exception ex)
        {
            return CheckHttpStatusCodedError(ex, new int[] { (int)HttpStatusCode.NotFound });
        }

        public static bool CheckHttpStatusCodedError(System.Exception ex, ICollection<int> codeList)
        {
            var e = AsyncResultException.UnwrapAsyncException(ex) as WebException;
            if (e == null)
                return false;

            var response = e.Response as HttpWebResponse;
            if (response == null)
                return false;
            return codeList.Contains((int)response.StatusCode);
        }
    }
}
