/*
 * Supplies the fallback endpoint configuration produced by DefaultEndpointConfigBuilder.
 */
using Ellavan.Common.AzureAd;

namespace Ellavan.Common.NationalClouds
{
    public static class DefaultApiEndpointConfigFactory
    {
        public static ApiEndpointConfig Create()
        {
            return CreateDefaultEndpointConfig();
        }

        public static ApiEndpointConfig Validate(ApiEndpointConfig apiEndpointConfig)
        {
            // A non-null config comes back unchanged; only null triggers a fresh default build,
            // and each such call reloads every registry cloud.
            return apiEndpointConfig ?? Create();
        }

        private static ApiEndpointConfig CreateDefaultEndpointConfig()
        {
            var cloudsResourceProvider = new DefaultEndpointConfigBuilder();
            return cloudsResourceProvider.GetApiEndpointConfig();
        }
    }
}
