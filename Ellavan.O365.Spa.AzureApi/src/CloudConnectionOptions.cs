/*
 * Holds the settings for one cloud connection: tenant, application and user identity, a secret or
 * certificate credential, request timeout, web request options and an error handler.
 */
using System;
using Ellavan.Common.AzureApi.CloudAuthentification;
using Ellavan.Spa.Common;
using System.Security;

namespace Ellavan.O365.Spa.AzureApi
{
    public class CloudConnectionOptions
    {
        public string Tenant { get; set; }
        public string ClientAppId { get; set; }
        public string UserName { get; set; }
        public SecureString Secret { get; set; }
        public ICertificate Certificate { get; set; }
        public TimeSpan RequestTimeout { get; set; }
        public RequestOptions WebRequestOptions { get; set; }
        public IErrorHandler ErrorHandler { get; set; }
    }
}
