using System;
using System.Collections.Generic;

namespace Ellavan.Common.AzureAPIHelper.AzureADConnectionFactory
{
    public class ADCollectorCreationSource : Ellavan.Common.AzureApi.GraphApi.IAzureApplicationCreationSource
    {
        private readonly Guid id;

        public ADCollectorCreationSource()
        {
            this.id = new Guid("2A80430E-DE47-4B45-A16D-8ABE3E4A8AB7");
        }

        public string GetUniqueUri()
        {
            // The format string has no placeholders and no arguments, so the literal comes back
            // unchanged and matches the sign-on URI.
            return string.Format("http://localhost/", new object[0]);
        }

        public string GetDisplayName()
        {
            return "AzureAdCollector";
        }

        public string GetSignOnOrl()
        {
            return "http://localhost/";
        }

        public List<KeyValuePair<string, string>> GetRequiredDelegatedPermissions()
        {
            return new List<KeyValuePair<string, string>>()
            {
                new KeyValuePair<string, string>("00000003-0000-0000-c000-000000000000", "14dad69e-099b-42c9-810b-d002981feec1"),
                new KeyValuePair<string, string>("00000003-0000-0000-c000-000000000000", "e1fe6dd8-ba31-4d61-89e7-88639da4683d"),
                new KeyValuePair<string, string>("00000002-0000-0000-c000-000000000000", "a42657d6-7f20-40e3-b6f0-cee03008a62a"),
                new KeyValuePair<string, string>("00000002-0000-0000-c000-000000000000", "e1fe6dd8-ba31-4d61-89e7-88639da4683d")
            };
        }

        public List<KeyValuePair<string, string>> GetRequiredApplicationPermissions()
        {
            // These two pairs are the same as the first two delegated pairs.
            return new List<KeyValuePair<string, string>>()
            {
                new KeyValuePair<string, string>("00000003-0000-0000-c000-000000000000", "14dad69e-099b-42c9-810b-d002981feec1"),
                new KeyValuePair<string, string>("00000003-0000-0000-c000-000000000000", "e1fe6dd8-ba31-4d61-89e7-88639da4683d")
            };
        }
    }
}
