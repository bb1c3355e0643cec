/*
 * Collects, from a common container's configuration, every scope setting whose name matches the
 * given scope's name, ignoring case. The result is never null: a failed configuration load is
 * traced and yields an empty list, as does a configuration with no scope settings.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Ellavan.AuditCoreHelpers.ConfigServerHelpers;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common.Services;

internal sealed class CommonContainerScopes
{
	internal static List<ScopeCommonSettings> GetScopesForContainer(ScopeCommonSettings scope, Guid containerId, Guid configurationId)
	{
		List<ScopeCommonSettings> list = new List<ScopeCommonSettings>();
		CommonContainerConfigurationProvider commonContainerConfigurationProvider = new CommonContainerConfigurationProvider(containerId, configurationId);
		CommonContainerConfiguration commonContainerConfiguration = null;
		try
		{
			// Any exception here is caught and only traced at information level, leaving the
			// configuration null.
			commonContainerConfiguration = commonContainerConfigurationProvider.GetConfiguration();
		}
		catch
		{
			Trace.TraceInformation(ResourceStrings.LookupString(2110822481), containerId, configurationId);
		}
		if (commonContainerConfiguration != null && CollectionChecks.ListHasItems(commonContainerConfiguration.ScopeCommonSettings))
		{
			list.AddRange(commonContainerConfiguration.ScopeCommonSettings.Where((ScopeCommonSettings s) => s.Name.EqualsOrdinalIgnoreCase(scope.Name)));
		}
		return list;
	}
}
