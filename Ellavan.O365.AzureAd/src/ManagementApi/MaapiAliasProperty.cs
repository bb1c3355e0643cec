/*
 * Extends MaapiProperty with a settable Alias string.
 */
namespace Ellavan.O365.AzureAd.ManagementApi
{
	public class MaapiAliasProperty : MaapiProperty
	{
		private string _alias;

		public string Alias
		{
			get
			{
				return _alias;
			}
			set
			{
				_alias = value;
			}
		}
	}
}
