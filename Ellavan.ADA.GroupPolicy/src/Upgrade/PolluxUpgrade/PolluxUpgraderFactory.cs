/*
 * Builds a PolluxUpgrader for one scope and wraps it in a SynchronizedUpgrader. The lock name
 * comes from the scope name, and the lock timeout is three days.
 */
using System;
using Ellavan.ADA.Workflow.Upgrade;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common.Services.Threading;

namespace Ellavan.ADA.GroupPolicy.Upgrade.PolluxUpgrade
{
	internal class PolluxUpgraderFactory
	{
        private static readonly TimeSpan TimeoutUpgraderLock = TimeSpan.FromDays(3);

		private readonly ScopeCommonSettings configurationItemSettings;
		private readonly CommonContainerConfiguration configuration;
		private readonly ICancellationToken cancellationToken;

		public PolluxUpgraderFactory(ScopeCommonSettings configurationItemSettings, CommonContainerConfiguration configuration, ICancellationToken cancellationToken)
		{
			this.configurationItemSettings = configurationItemSettings;
			this.configuration = configuration;
			this.cancellationToken = cancellationToken;
		}

		public IUpgrader CreateUpgrader()
		{
			return new SynchronizedUpgrader(new PolluxUpgrader(this.configurationItemSettings, this.configuration, this.cancellationToken), GetUpgraderLockName(), TimeoutUpgraderLock);
		}

		private string GetUpgraderLockName()
		{
			// For a scope named Sales the name is Global\Sales; two scopes with the same name
			// share one lock name.
			return string.Concat(@"Global\", this.configurationItemSettings.Name);
		}
	}
}
