/*
 * Builds an ApiEndpointConfig for a repository path and identity by passing both to a new
 * AzureAdEndpointBuilder and returning what its GetApiEndpointConfig gives back; the public Create
 * only forwards to the private helper.
 */
using System;
using Ellavan.Common.AzureAd;

namespace Ellavan.Common.NationalClouds
{
    public static class ApiEndpointConfigFactory
    {
        public static ApiEndpointConfig Create(string repositoryPath, Guid identity)
        {
            return Create2(repositoryPath, identity);
        }

        private static ApiEndpointConfig Create2(string azureEndpointRepositoryPath, Guid identity)
        {
            var cloudsResourceProvider = new AzureAdEndpointBuilder(azureEndpointRepositoryPath, identity);
            var apiEndpointConfig = cloudsResourceProvider.GetApiEndpointConfig();
            return apiEndpointConfig;
        }
    }
}
