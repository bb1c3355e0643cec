/*
 * Builds the two change providers: one reads Teams events from the audit log repository, and the
 * other reads Microsoft Graph events through an event filter. Each builds a path manager from the
 * organization and tenant, opens a repository at its audit log path, and wraps it in an event
 * provider. The provider enumerates from the cookie's matching timestamp up to DateTime.MaxValue.
 * The returned provider also gets a callback that reads the event provider's last written event
 * time each time it is called.
 */
using Ellavan.O365.AzureAd;
using Ellavan.O365.AzureAd.ManagementApi;
using Ellavan.O365.AzureActivityDataProvider.Teams;
using System;


internal static class ProviderFactory
{
	public static TeamsAzureAdChangeProvider<MaapiTeamsEvent> CreateTeamsProvider(
		Guid tenantId,
		string organizationName,
		TeamsDataAnalyzerEventCookie eventCookie)
	{
		var changeCreator = new MaapiTeamsBasedChangeCreator();
		var pathManager = new RepositoryTeamsPathManager(organizationName, tenantId);
		var repository = new MaapiRepositoryManager(pathManager.GetAuditLogPath());
		var eventProvider = new AuditEventLogEventProvider<MaapiTeamsEvent>(repository);

		// The enumerator is created here, and the lambda captures the event provider, so the
		// callback reports its current value rather than a copy taken now.
		return new TeamsAzureAdChangeProvider<MaapiTeamsEvent>(
			eventProvider.GetEvents(eventCookie.AuditGeneralLastEventTimeWritten, DateTime.MaxValue).GetEnumerator(),
			changeCreator,
			() => eventProvider.LastEventTimeWritten);
	}

	public static TeamsAzureAdChangeProvider<MaapiAzureAdEvent> CreateMsGraphProvider(
		Guid tenantId,
		string organizationName,
		TeamsDataAnalyzerEventCookie eventCookie)
	{
		var filter = new MicrosoftGraphEventFilter();
		var eventPathManager = new RepositoryMsGraphPathManager(organizationName, tenantId);

		var changeCreator = new Ellavan.O365.AzureAd.EventChangeMatching.MsGraphTeamsEventBasedChangeCreator(tenantId, organizationName, filter);
		var repositoryManager = new Ellavan.O365.AzureAd.ManagementApi.RepositoryManager(eventPathManager.GetAuditLogPath());
		var eventProvider = new AuditEventLogEventProvider<MaapiAzureAdEvent>(repositoryManager);

		// Starts from the Graph timestamp in the cookie, not the general audit one used by the
		// Teams provider.
		return new TeamsAzureAdChangeProvider<MaapiAzureAdEvent>(
			eventProvider.GetEvents(eventCookie.MsGraphLastEventTimeWritten, DateTime.MaxValue).GetEnumerator(),
			changeCreator,
			() => eventProvider.LastEventTimeWritten);
	}
}
