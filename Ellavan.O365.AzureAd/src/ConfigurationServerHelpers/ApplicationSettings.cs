/*
 * Holds the application id, tenant and secret used to sign in as an application, and reports
 * whether any of the three is missing.
 */
using System;
using System.Security;

namespace Ellavan.O365.AzureAd.ConfigurationServerHelpers
{
    public class ApplicationSettings
    {
        public ApplicationSettings()
        {
        }

        public ApplicationSettings(string applicationId, string tenant, SecureString applicationSecret)
        {
            ApplicationSecret = applicationSecret;
            ApplicationId = applicationId;
            Tenant = tenant;
        }
        public string ApplicationId { get; set; }
        public string Tenant { get; set; }
        public SecureString ApplicationSecret { get; set; }
        public bool IsEmpty()
        {
            // Returns true when any one value is null or empty; a secret of length zero counts as
            // empty.
            return string.IsNullOrEmpty(ApplicationId) || string.IsNullOrEmpty(Tenant) || ApplicationSecret.Length == 0;
        }
    }
}
