/*
 * Supplies an audited system id and three settings node names: for the collector, the managed
 * object and the item.
 */
namespace Ellavan.Spa.Common.Sit.Config.Extractor
{
	internal interface IConfigurationExtractorParameters
	{
		string AuditedSystemId
		{
			get;
		}

		string CollectorSitSettingsNodeName
		{
			get;
		}

		string ManagedObjectSitSettingsNodeName
		{
			get;
		}

		string ItemSitSettingsNodeName
		{
			get;
		}
	}
}
