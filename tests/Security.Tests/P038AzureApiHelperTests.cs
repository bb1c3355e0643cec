using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using Ellavan.Common.AzureAd;
using Ellavan.Common.AzureAd.Authentication;
using Ellavan.Common.AzureApi.GraphApi;
using Ellavan.Common.AzureApiHelper;
using Ellavan.Common.AzureApiHelper.AzureADConnectionFactory;
using Ellavan.Common.AzureApiHelper.SharePoint;
using Xunit;

namespace Security.Tests
{
#pragma warning disable CS0612 // ApplicationFactory is marked obsolete in the product
    public class P038AzureApiHelperTests
    {
        private sealed class CollectorMetadata : ApplicationMetadata
        {
            public CollectorMetadata(AzureApplicationType type, ApiEndpointPermissions permissions) : base(type, permissions) { }
            public override string GetUniqueUri() => "Ellavan://p038-" + Type;
        }

        // An unreachable loopback cloud: sign-in and Graph requests fail at once.
        private static ApiEndpointConfig LoopbackCloud(string mailPermission) => new ApiEndpointConfig
        {
            AzureADAuthenticationEndpoint = "http://127.0.0.1:9/",
            AzureADGraphEndpoint = "http://127.0.0.1:9",
            MicrosoftGraphEndpoint = "http://127.0.0.1:9",
            HasNationalCloudTemplate = true,
            Permissions = new ApiEndpointPermissions { ExchangeOnlineStateInTimeMailReadPermission = mailPermission }
        };

        [Fact]
        public void RequiredPermissions_FollowTheCloudsMailPermission()
        {
            var gcc = LoopbackCloud("Mail.ReadBasic.All").Permissions;
            var sit = new CollectorMetadata(AzureApplicationType.ExchangeOnlineStateInTime, gcc).GetRequiredApplicationPermissions();
            Assert.Contains(new KeyValuePair<string, string>(GraphApiConstants.MicrosoftGraphId, "Mail.ReadBasic.All"), sit);
            Assert.Contains(new KeyValuePair<string, string>(GraphApiConstants.MicrosoftGraphId, "Mail.Read"),
                new CollectorMetadata(AzureApplicationType.ExchangeOnlineStateInTime, LoopbackCloud("Mail.Read").Permissions).GetRequiredApplicationPermissions());

            // Teams asks without endpoint permissions and gets the team member permission.
            Assert.Contains(new KeyValuePair<string, string>(GraphApiConstants.MicrosoftGraphId, GraphApiConstants.MsGraphTeamMemberReadAll),
                new TeamsCollectorCreationSource().GetRequiredApplicationPermissions());
        }

        [Fact]
        public void FileCache_KeysByTenantAndApplication_AndDropsUnreadableFiles()
        {
            var dir = Path.Combine(Path.GetTempPath(), "p038-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                var file = Path.Combine(dir, "cache.xml");
                var source = new TeamsCollectorCreationSource();
                FileCacheUtils.UpdateFileCacheRecord(file, "admin@Contoso.onmicrosoft.com", "tenant-1", "app-1", source);
                FileCacheUtils.UpdateFileCacheRecord(file, "admin@fabrikam.onmicrosoft.com", "tenant-2", "app-2", source);

                string appId = null, tenantId = null;
                bool psOnly = true;
                // Another user of the same tenant, in other case, finds the tenant's record.
                Assert.True(FileCacheUtils.TryReadFileCache(file, "other@CONTOSO.onmicrosoft.com", source, ref appId, ref tenantId, ref psOnly));
                Assert.Equal(("app-1", "tenant-1", false), (appId, tenantId, psOnly));
                Assert.True(FileCacheUtils.TryReadFileCache(file, "x@fabrikam.onmicrosoft.com", source, ref appId, ref tenantId, ref psOnly));
                Assert.Equal("app-2", appId);
                // Another application of the same tenant has no record.
                Assert.False(FileCacheUtils.TryReadFileCache(file, "admin@contoso.onmicrosoft.com", new SharePointCollectorCreationSource(), ref appId, ref tenantId, ref psOnly));

                File.WriteAllText(file, "<AzureAuxiliaryCache><Entry");
                Assert.False(FileCacheUtils.TryReadFileCache(file, "admin@contoso.onmicrosoft.com", source, ref appId, ref tenantId, ref psOnly));
                Assert.False(File.Exists(file));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void Connect_AnswersFromTheMemoryCache_AndTellsCriticalErrors()
        {
            var cloud = LoopbackCloud("Mail.Read");
            var metadata = new CollectorMetadata(AzureApplicationType.AzureAd, cloud.Permissions);
            var password = SecureStringServices.StringToSecureString("secret");

            // A tenant known from an earlier connection is answered without any request.
            TenantInfoMemoryCache.PutInfoToCache("admin@cached.onmicrosoft.com", metadata, "tenant-c", "app-c");
            var known = ApplicationFactory.CreateCloudConnection("user@Cached.onmicrosoft.com", password, metadata, cloud, null, memoryCache: true);
            Assert.Equal(("tenant-c", "app-c"), (known.TenantId, known.ApplicationId));

            // Bad credentials, no network and timeouts end the search for a connection; other errors let it go on.
            Assert.True(ConnectionFactoryErrorHelper.IsCriticalException(new GraphAPIAuthException("AADSTS50126")));
            Assert.False(ConnectionFactoryErrorHelper.IsCriticalException(new GraphAPIAuthException("AADSTS65001")));
            Assert.True(ConnectionFactoryErrorHelper.IsCriticalException(new WebException("no route")));
        }
    }
#pragma warning restore CS0612
}
