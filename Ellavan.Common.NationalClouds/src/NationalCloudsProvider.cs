// Written from its callers (AzureAdEndpointBuilder): picks the endpoint template of one instance.
using System;
using System.Collections.Generic;
using Ellavan.Common.NationalClouds;

/// <summary>
/// Reads the instance's template reference (NationalCloudsConfigReader) and gives the endpoints of
/// the cloud it names. A name the registry knows gives that built-in cloud; any other name is a
/// custom template file of that name in the configuration folder, read by CustomCloudFileReader
/// (which falls back to the global template). IsEnabled and GetOptions describe the endpoint
/// given last.
/// </summary>
internal sealed class NationalCloudsProvider : INationalCloudProvider
{
	private readonly INationalCloudsConfigurationReader configurationReader = new NationalCloudsConfigReader();
	private readonly MailPermissionSettings options = new MailPermissionSettings();
	private bool enabled;

	public NationalCloudEndpoint GetEndpoint(string name, Guid identity)
	{
		NationalCloudTemplateReference reference = configurationReader.Read(name, identity);
		TemplateReference template = reference.TemplateReference;
		if (template != null && template.Permissions != null)
		{
			options.SetMailReadPermission(template.Permissions.ExchangeOnlineStateInTimeMailRead);
		}
		string endpointType = template == null ? null : template.EndpointType;
		string globalCloud = ResourceStrings.GetString(-1027377131);
		if (String.IsNullOrEmpty(endpointType))
		{
			endpointType = globalCloud;
		}

		NationalCloudEndpoint endpoint;
		Dictionary<string, NationalCloudEndpoint> clouds = new NationalCloudRegistry().GetNationalClouds();
		if (clouds.TryGetValue(endpointType, out endpoint))
		{
			// The global cloud is the default: only another cloud counts as a national one.
			enabled = !String.Equals(endpointType, globalCloud, StringComparison.OrdinalIgnoreCase);
			return endpoint;
		}
		endpoint = new CustomCloudFileReader(name, endpointType).LoadEndpoint();
		enabled = true;
		return endpoint;
	}

	public bool IsEnabled()
	{
		return enabled;
	}

	public MailPermissionSettings GetOptions()
	{
		return options;
	}
}
