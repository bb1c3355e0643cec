/*
 * Wraps a single RiskAssessmentProxySettings reference, fixed at construction and stored without a
 * null check.
 */
namespace Ellavan.Spa.Common.Sit.Config
{
	internal class RiskAssessmentConfiguration
	{
		private readonly RiskAssessmentProxySettings proxySettings;

		public RiskAssessmentProxySettings ProxySettings
		{
			get
			{
				return proxySettings;
			}
		}

		public RiskAssessmentConfiguration(RiskAssessmentProxySettings proxySettings)
		{
			this.proxySettings = proxySettings;
		}
	}
}
