// Missing from the tree: the default video share name of the partial class UavrCommonConfigurationSettings.
namespace Ellavan.UAVR.ConfigurationModel
{
	public partial class UavrCommonConfigurationSettings
	{
		const string DEFAULTVIDEOSHARENAME = "UAVRVideo";
	}
}
