/*
 * Builds SharePoint endpoint URLs and writes request bodies. The two path helpers append a slash
 * only when it is missing, so a base URL with or without a trailing slash yields the same
 * endpoint. The admin URL is derived by stripping the tenant's domain suffix, found by
 * DomainNameCalculator, and inserting "-admin" before the SharePoint domain.
 */
using System;
using System.Net;
using System.Text;
using Ellavan.O365.Spa.AzureApi.MicrosoftDomains;

namespace Ellavan.O365.Spa.Core.Common
{
    public static class RequestHelper
    {
        public static string GetSitesAsmxUrl(string url)
        {
            if (!url.EndsWith("/"))
            {
                url += "/";
            }
            return url + "portal/sites/sites.asmx";
        }

        public static string GetProcessQueryUrl(string url)
        {
            if (!url.EndsWith("/"))
            {
                url += "/";
            }
            return url + "_vti_bin/client.svc/ProcessQuery";
        }
        /// <summary>
        /// Content is written as UTF-8; disposing the writer flushes it into the request stream and
        /// closes that stream.
        /// </summary>
        public static void WriteRequestBody(HttpWebRequest request, string content)
        {
            Encoding unicodeEncoding = Encoding.UTF8;
            using (var requestStreem = request.GetRequestStream())
            using (var streamWriter = new System.IO.StreamWriter(requestStreem, unicodeEncoding))
            {
                streamWriter.Write(content);
            }
        }


        public static string GenerateSharepointAdminUrlFromTenantName(string tenantName, string sharePointDomain)
        {
            return GenerateUrlV2(GetDomainNameFromTenant(tenantName), sharePointDomain);
        }

        private static string GenerateUrlV2(string spoDomainName, string sharePointDomain)
        {
            return "https://" + spoDomainName + "-admin" + "." + sharePointDomain;
        }

        public static string GetDomainNameFromTenant(string tenantName)
        {
            var tenantDomain = DomainNameCalculator.GetDomain(tenantName);
            // If the calculated domain were "onmicrosoft.com", then "example.onmicrosoft.com"
            // would become "example"; Replace removes every occurrence, not only a trailing one.
            return tenantName.Replace("." + tenantDomain, string.Empty);
        }
    }
}
