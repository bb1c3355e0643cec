using System;
using System.IO;
using Ellavan.Common.AzureAd;
using Ellavan.Common.NationalClouds;
using Xunit;

namespace Security.Tests
{
    public class P051NationalCloudsTests
    {
        private const string Template =
            "<NationalCloud>" +
            "<AzureADAuthenticationEndpoint>https://login.example.cn</AzureADAuthenticationEndpoint>" +
            "<MicrosoftGraphEndpoint>https://graph.example.cn</MicrosoftGraphEndpoint>" +
            "<SharepointDomain>sharepoint.example.cn</SharepointDomain>" +
            "</NationalCloud>";

        private sealed class CloudTemplateReader : XmlFileSettingsReader<NationalCloudEndpoint>
        {
            public CloudTemplateReader() : base("cloud.xml", Template) { }
        }

        [Fact]
        public void CloudTemplate_IsCreatedFromBuiltInText_ThenReadBackAfterEdit()
        {
            string folder = Path.Combine(Path.GetTempPath(), "P051_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                var reader = new CloudTemplateReader();
                Assert.False(reader.Exists(folder));
                NationalCloudEndpoint endpoint = reader.Read(folder);
                Assert.True(reader.Exists(folder));
                Assert.Equal("https://login.example.cn", endpoint.AzureADAuthenticationEndpoint);
                Assert.Equal("https://graph.example.cn", endpoint.MicrosoftGraphEndpoint);
                Assert.Null(endpoint.ManagementActivityAPIEndpoint);
                Assert.False(endpoint.HasCustomTemplate);

                endpoint.MicrosoftGraphEndpoint = "https://graph.custom.example";
                reader.Write(folder, endpoint);
                Assert.Equal("https://graph.custom.example", reader.Read(folder).MicrosoftGraphEndpoint);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void Validate_KeepsAGivenEndpointConfig()
        {
            var config = new ApiEndpointConfig { MicrosoftGraphEndpoint = "https://graph.example.cn" };
            Assert.Same(config, DefaultApiEndpointConfigFactory.Validate(config));
        }
    }
}
