// The provider's properties helper (ChangeReporterProvider3), lost from the tree and written from its
// caller (ChangeReporterProvider: it forwards the console's property queries and commands here, and
// UseAgents hands it the agents' state and the client proxy). It answers one property, whether the
// provider's agents are in use, and carries out no command.
using System.Collections.Generic;
using EllaVan.ChangeReporterProviderInterfaces;
using EllaVan.ProviderCommonHelper;

namespace EllaVan.SCChangeReporterProvider
{
    internal class ChangeReporterProvider3 : ProviderPropertiesImpl
    {
        private bool m_providerEnabled;
        private IChangeReporterProviderClientProxy m_clientProxy;

        public void SetProviderEnabled(bool enabled)
        {
            m_providerEnabled = enabled;
        }

        public void SetClientProxy(IChangeReporterProviderClientProxy clientProxy)
        {
            m_clientProxy = clientProxy;
        }

        protected override void GetSupportedProperties<T>(Dictionary<SupportedPropertiesType, GetPropValueFunc<T>> dict)
        {
            dict[SupportedPropertiesType.ProviderEnabled] = () => GetPropValue<T, bool>(m_providerEnabled);
        }
    }
}
