// Missing from the tree: the attribute names of the UAVR common settings node (video share),
// written from UavrCommonConfigurationSettings; each value is the name itself.
namespace Ellavan.UAVR.ConfigurationModel
{
	public static class ConfigurationSettingsKeys
	{
		public const string CustomShare = "CustomShare";
		public const string CustomUser = "CustomUser";
		public const string DefaultShareName = "DefaultShareName";
		public const string SubfolderName = "SubfolderName";
		public const string UseCustomShare = "UseCustomShare";
	}
}
