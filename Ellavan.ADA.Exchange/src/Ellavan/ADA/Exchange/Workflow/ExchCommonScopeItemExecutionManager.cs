/*
 * Abstract base for the Exchange scope-item managers. It loads the scope item's ExchangeSettings
 * on first use and serves that object to the base class as its common settings. Derived classes
 * only supply the executor.
 */
using Ellavan.ADA.Common;
using Ellavan.ADA.Exchange.Configuration;
using Ellavan.ADA.Workflow.Common;

namespace Ellavan.ADA.Exchange.Workflow
{
    public abstract class ExchCommonScopeItemExecutionManager : CommonScopeItemExecutionManager
    {
        /// <summary>
        /// Stays null until Configuration is first read.
        /// </summary>
        private ExchangeSettings configuration;

        // The derived managers run one Exchange scope item (003 and 018 create them from their
        // command lines); their records are tagged as Exchange ones.
        protected ExchCommonScopeItemExecutionManager(System.Guid containerId, System.Guid scopeId, string errorFileName)
            : base(containerId, scopeId, Ellavan.ADA.Common.Logging.ChangeProviderType.ExchangeServers, errorFileName)
        {
        }
        protected ExchangeSettings Configuration
        {
            get
            {
                // Loaded from the container and scope item ids on first read and cached. If the
                // provider returns null, the next read tries again.
                if (configuration == null)
                {
                    ExchangeSettingsProvider provider = new ExchangeSettingsProvider(this.containerId, this.scopeItemId);
                    this.configuration = provider.GetConfiguration();
                }
                return this.configuration;
            }
        }
        /// <summary>
        /// The base class reads its settings through this override, so it sees the same cached
        /// Exchange settings object as the derived executors.
        /// </summary>
        protected override ActiveDirectoryCommonSettings CommonSettings
        {
            get { return this.Configuration; }
        }
    }
}
