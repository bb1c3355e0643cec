/*
 * Classifies failures from Azure AD connection attempts. IsCriticalException flags bad credentials
 * by AADSTS code, web errors that got no response, and timeouts. GetWebExceptionText reads the
 * body of a WebException so that CheckIfAuthRequestDenied can search it for the consent message.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using Ellavan.Common.AzureAd;
using Ellavan.Common.AzureApi;
using Ellavan.Common.AzureAd.Authentication;

namespace Ellavan.Common.AzureApiHelper.AzureADConnectionFactory
{
    public class ConnectionFactoryErrorHelper
    {
        /// <summary>
        /// Error codes that count as invalid credentials, compared ignoring case.
        /// </summary>
        public static readonly string[] AuthCredentialsErrors = new string[] {
                "AADSTS50126",
                "AADSTS50012",
                "AADSTS70002",
                "AADSTS50056",
                "AADSTS70002"
            };

        public static bool IsCriticalException(Exception e)
        {
            if (e is GraphAPIAuthException gaex)
            {
                // Only auth exceptions with a non-empty error code are checked against the list;
                // an empty code falls through to the later tests.
                if (!string.IsNullOrEmpty(gaex.ErrorCode))
                {
                    if (AuthCredentialsErrors.Any(code => string.Compare(code, gaex.ErrorCode, StringComparison.OrdinalIgnoreCase) == 0))
                    {
                        // invalid credentials
                        return true;
                    }
                }
            }

            // A WebException without a response means no HTTP reply came back, so it counts as a
            // connection failure. One that carries a response is not critical here.
            if ((e as WebException != null) && ((WebException)e).Response == null)
            {
                // general connection error
                return true;
            }

            if (e is TimeoutException)
            {
                //timeout
                return true;
            }

            // Anything else, including auth errors with other codes, is reported as not critical.
            return false;
        }

        public static string GetWebExceptionText(WebException wex)
        {
            string returnVal = string.Empty;
            // A null exception, response or stream gives an empty string.
            if (wex?.Response?.GetResponseStream() != null)
            {
                returnVal = new StreamReader(wex.Response.GetResponseStream()).ReadToEnd();

                try
                {
                    // Rewinding lets a later reader see the body again; a stream that cannot seek
                    // throws here, and that is ignored.
                    wex.Response.GetResponseStream().Position = 0;
                }
                catch (Exception) { }
            }

            return returnVal;
        }

        public static bool CheckIfAuthRequestDenied(WebException wex)
        {
            string text = GetWebExceptionText(wex);
            // The match is case-sensitive and on a fixed English sentence, so an empty body gives
            // false.
            return text.Contains("The user or administrator has not consented to use the application");
        } 

        /// <summary>
        /// Called after a consent error: signs the user in through a public client and throws
        /// UserNotGlobalAdminException when the user is not a global administrator, the cause an
        /// administrator's consent would remove. Any other failure of this check is only traced, so
        /// the caller rethrows its own error.
        /// </summary>
        public static void CheckForInsufficientAuthorizationAndRethrow(IGraphApiConnectionFactory factory, IConnectionCreator connectionCreator,
            string userName, SecureString userPassword, ApiEndpointConfig apiEndpointConfig)
        {
            try
            {
                // The out value is discarded; the call is made only for the exceptions it may
                // raise.
                new WellKnownConnectionCreator(factory, apiEndpointConfig, connectionCreator)
                    .TryGetWellKnownConnection(userName, userPassword, true, out _);
            }
            catch (UserNotGlobalAdminException)
            {
                throw;
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.TraceInformation("ConnectionFactoryErrorHelper: authorization check failed: " + e.Message);
            }
        }
    }
}
