using System;
using System.IO;
using System.Linq;
using System.Net;
using Ellavan.Common.AzureAd.Authentication;

namespace Ellavan.Common.AzureApiHelper.AzureADConnectionFactory
{
    public class ConnectionFactoryErrorHelper
    {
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
                if (!string.IsNullOrEmpty(gaex.ErrorCode))
                {
                    if (AuthCredentialsErrors.Any(code => string.Compare(code, gaex.ErrorCode, StringComparison.OrdinalIgnoreCase) == 0))
                    {
                        // invalid credentials
                        return true;
                    }
                }
            }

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

            return false;
        }

        public static string GetWebExceptionText(WebException wex)
        {
            string returnVal = string.Empty;
            if (wex?.Response?.GetResponseStream() != null)
            {
                returnVal = new StreamReader(wex.Response.GetResponseStream()).ReadToEnd();

                try
                {
                    wex.Response.GetResponseStream().Position = 0;
                }
                catch (Exception) { }
            }

            return returnVal;
        }

        public static bool CheckIfAuthRequestDenied(WebException wex)
        {
            string text = GetWebExceptionText(wex);
            return text.Contains("The user or administrator has not consented to use the application");
        } 
    }
}
