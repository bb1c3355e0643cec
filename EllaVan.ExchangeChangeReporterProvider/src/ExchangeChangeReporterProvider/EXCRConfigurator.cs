/*
 * Binds the generic configurator to EXCRConfiguration and supplies its default configuration text.
 */
using EllaVan.ChangeReporterProviderInterfaces;
using System.Xml.Serialization;
namespace EllaVan.ExchangeChangeReporterProvider
{
	public class EXCRConfigurator : ProviderConfigurator<EXCRConfiguration>
	{
		public override string DefaultConfiguration
		{
			get
			{
				return b.au();
			}
		}
	}
}
