/*
 * Serializable holder for one tenant name, read and written as XML by TenantStorage.
 */
using System;
using Ellavan.Common.Services;
using Ellavan.Common.Services.IO;
using Ellavan.Common.Services.Threading;

namespace Ellavan.O365.AzureAd.AzureAdHelper
{
    [Serializable]
    public class Tenant
    {
        public string Name { get; set; }
    }
}
