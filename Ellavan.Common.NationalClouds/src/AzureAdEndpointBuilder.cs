/*
 * Builds an ApiEndpointConfig for one configuration folder and cloud instance id. A
 * NationalCloudsProvider owned by the builder resolves the endpoint. Its addresses, domains and
 * custom-template flag are copied field by field. The provider also reports whether national cloud
 * templates are enabled and supplies the mail-read permission.
 */
using System;
using Ellavan.Common.AzureAd;
using Ellavan.Common.NationalClouds;

internal sealed class AzureAdEndpointBuilder : IApiEndpointConfigProvider
{
	private readonly string configurationFolderPath;
	private readonly Guid cloudInstanceId;
	private readonly INationalCloudProvider provider = new NationalCloudsProvider();

	public AzureAdEndpointBuilder(string configurationFolderPath, Guid cloudInstanceId)
	{
		this.configurationFolderPath = configurationFolderPath;
		this.cloudInstanceId = cloudInstanceId;
	}

	private string GetConfigurationFolderPath()
	{
		return configurationFolderPath;
	}

	private Guid GetCloudInstanceId()
	{
		return cloudInstanceId;
	}

	public ApiEndpointConfig GetApiEndpointConfig()
	{
		// Permissions is created up front so the mail-read permission can be assigned at the end
		// without a null check.
		ApiEndpointConfig config = new ApiEndpointConfig()
		{
			Permissions = new ApiEndpointPermissions()
		};
		// The builder keeps no result of its own, so each GetApiEndpointConfig call asks the
		// provider for the endpoint again.
		NationalCloudEndpoint endpoint = GetEndpoint();
		config.AzureADAuthenticationEndpoint = endpoint.AzureADAuthenticationEndpoint;
		config.AzureADGraphEndpoint = endpoint.AzureADGraphEndpoint;
		config.MicrosoftGraphEndpoint = endpoint.MicrosoftGraphEndpoint;
		config.ManagementActivityAPIEndpoint = endpoint.ManagementActivityAPIEndpoint;
		config.ExchangeOnlinePowerShellEndpoint = endpoint.ExchangeOnlinePowerShellEndpoint;
		config.SharepointDomain = endpoint.SharepointDomain;
		config.ServiceEndpointsDomain = endpoint.ServiceEndpointsDomain;
		config.HasCustomTemplate = endpoint.HasCustomTemplate;
		// This flag comes from the provider, not from the endpoint copied above.
		config.HasNationalCloudTemplate = provider.IsEnabled();
		config.Permissions.ExchangeOnlineStateInTimeMailReadPermission = provider.GetOptions().GetMailReadPermission();
		return config;
	}

	private NationalCloudEndpoint GetEndpoint()
	{
		return provider.GetEndpoint(GetConfigurationFolderPath(), GetCloudInstanceId());
	}
}
