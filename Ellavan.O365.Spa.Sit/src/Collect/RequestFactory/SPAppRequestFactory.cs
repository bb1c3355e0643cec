/*
 * Gets a SharePoint app-only token with the client credentials grant. Each refresh posts the app
 * client id and secret to the tenant's OAuth token endpoint, for a resource built from a fixed
 * resource id, the site host and the tenant name. It reads access_token and expires_in from the
 * JSON reply. The base class caches the result and renews it near expiry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;
using Ellavan.O365.Spa.Core.Common;
using Ellavan.O365.Spa.Sit.Collect.Configuration;
using Ellavan.Spa.Common;

namespace Ellavan.O365.Spa.Sit.Collect.RequestFactory
{
    internal class SPAppRequestFactory : RequestFactory
    {
        private readonly string tenantName;
        private readonly string resource = "00000003-0000-0ff1-ce00-000000000000";

        public SPAppRequestFactory(string tenantName, string url, bool isTeams, ConnectInfo connectInfo, RequestConfiguration requestConfiguration, CancellationToken cancellationToken) : base(url, isTeams, connectInfo, requestConfiguration, cancellationToken)
        {
            this.tenantName = tenantName;
        }

        protected override AuthInfo UpdateToken()
        {
            var webRequest = (HttpWebRequest)WebRequest.Create("https://accounts.accesscontrol.windows.net/" + tenantName + "/tokens/OAuth/2");

            webRequest.UserAgent = ConnectInfo.Application;
            webRequest.Method = "POST";
            webRequest.ContentType = "application/x-www-form-urlencoded";

            StringBuilder requestBody = new StringBuilder("grant_type=client_credentials");
            // The client id is sent as id@tenant, percent-encoded.
            requestBody.Append("&client_id=" + Uri.EscapeDataString(ConnectInfo.SPAppClientId + "@" + tenantName));
            requestBody.Append("&client_secret=" + Uri.EscapeDataString(ConnectInfo.SPAppClientSecret));
            // Resource is built from the host of the site URL, followed by the tenant
            // name.
            requestBody.Append("&resource=" + Uri.EscapeDataString(resource + "/" + Url.Replace("https://", string.Empty).Split('/')[0] + "@" + tenantName));

            const string headerKeyAccessToken = "access_token";
            const string headerKeyExpiresIn = "expires_in";

            using (Stream s = webRequest.GetRequestStream())
                RequestHelper.WriteRequestBody(webRequest, requestBody.ToString());

            string requestTokenResult;
            using (WebResponse webResponse = webRequest.GetResponse())
            using (Stream stream = webResponse.GetResponseStream())
            using (StreamReader reader = new StreamReader(stream))
                requestTokenResult = reader.ReadToEnd();

            var jss = new JavaScriptSerializer();
            // The reply is parsed as a generic dictionary; a missing key makes the indexer throw
            // KeyNotFoundException.
            var responseData = jss.Deserialize<object>(requestTokenResult) as Dictionary<string, object>;
            var expiresIn = int.Parse(responseData[headerKeyExpiresIn].ToString());
            var accessToken = responseData[headerKeyAccessToken].ToString();
            // The expiration is computed from the local UTC clock. For example, expires_in 3600
            // gives now plus one hour, and the base class renews the token from 59 minutes onward.
            var expiration = DateTime.UtcNow.AddSeconds(expiresIn);

            return new AuthInfo { Token = accessToken, Expiration = expiration };
        }
    }
}
