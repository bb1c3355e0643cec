/*
 * Serves one page of Azure AD change records per command. It reads the command parameters and
 * resolves a paging cookie, then pulls the next batch through a batch provider built over a
 * cookie-tracking enumerator. Each change becomes an activity node under a scope node, which is
 * returned with an updated cookie and a has-more-data flag. The provider and enumerator are kept
 * in fields between calls, so consecutive calls with a matching cookie continue the same
 * enumeration. Dispose releases both.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Ellavan.AuditCore;
using Ellavan.Auditing.Workflow;
using Ellavan.O365.AzureAd;
using Ellavan.O365.AzureAdAuditDataModel;
using Ellavan.O365.AzureActivityDataProvider;
using Ellavan.O365.AzureActivityDataProvider.CoreTransport;
using Ellavan.Auditing.Services;
using Ellavan.Common.Services;
using Ellavan.CoreTransport.Common;
using Ellavan.CoreTransport.Services.Logs.Providers.Batch;
using Ellavan.O365.AzureActivityDataProvider.Teams;
using Ellavan.Common.Messaging;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

internal sealed class AzureAdChangeCommandHandler : CommandHandler
{
	private BatchProvider<AzureAdChange> _azureAdBatchProvider;
	/// <summary>
	/// Assigned together with _azureAdBatchProvider, so when the provider is non-null this is
	/// non-null too.
	/// </summary>
	private AzureAdChangeEnumeratorWithCookie<AzureAdChange> azureAdChangeEnumeratorWithCookie;


	#region CommandHandler implementation

	public override Lifetime Lifetime => Lifetime.Short;

	protected override DataResponse CreateResponseCore(Command command, System.Threading.CancellationToken ct)
	{
		Trace.TraceInformation("CreateResponseCore started.");

		var reader = new CommandParametersReader();
		var commandParameters = reader.ReadCommandParameters(command);

		return BuildChangeResponse(commandParameters);
	}
	#endregion

	/// <summary>
	/// Main provider method, reads command parameters, returns response
	/// </summary>
	public DataResponse BuildChangeResponse(CommandParametersContainer commandParameters)
	{
		var scopeNode = ACNodeFactory.CreateNode(ACNodeName.Scope, ACNodeType.Scope);
		var configuration = commandParameters.Configuration;

		var changeMetadata = new ChangeMetadata
		{
			AuditSystemGuid = configuration.AuditSystemSettings.Id,
			AuditItemType = configuration.ScopeSettings?.Type ?? string.Empty,
			AuditItemValue = configuration.ScopeSettings?.Name ?? string.Empty,
			ManagedObjectDisplayName = configuration.AuditSystemSettings.ContainerName,
			ManagedObjectGuid = configuration.AuditSystemSettings.ContainerId
		};


		// Starts from the serialized Teams cookie when the command carries one; otherwise a fresh
		// cookie begins at the command's From value.
		TeamsCookie deserializedCookie;

		if (commandParameters.Cookie?.TeamsCookie != null)
		{
			deserializedCookie = TeamsCookie.Deserialize(commandParameters.Cookie.TeamsCookie);
		}
		else
		{
			deserializedCookie = new TeamsCookie { From = commandParameters.From };
		}

		// Rebuilds the path, enumerator and provider on the first call, or when the enumerator has
		// a cookie that differs from the incoming one. If the enumerator's cookie is null, the
		// existing pair is reused.
		if (_azureAdBatchProvider == null || (azureAdChangeEnumeratorWithCookie.Cookie != null && !azureAdChangeEnumeratorWithCookie.Cookie.Equals(deserializedCookie)))
		{
			var shortTermArchivePath = configuration.CommonSettings.AuditArchive.ShortTermArchivePath;
			var manager = new RepositoryTeamsPathManager(shortTermArchivePath, commandParameters.ScopeId, new AzureAdScopeNamingHandlerExternal(shortTermArchivePath));
			azureAdChangeEnumeratorWithCookie = new AzureAdChangeEnumeratorWithCookie<AzureAdChange>(manager.GetDataPath(), deserializedCookie);
			_azureAdBatchProvider = new AzureAdChangeBatchProvider(azureAdChangeEnumeratorWithCookie, commandParameters.BatchSize);
		}

		var hasMoreData = false;

		var converter = new ChangeConverter();

		if (_azureAdBatchProvider.MoveNext())
		{
			foreach (AzureAdChange azureAdChange in _azureAdBatchProvider.Current.Data)
			{
				var eventActivities = converter.Convert(azureAdChange, changeMetadata);

				// Only the first activity produced for each change is added to the scope node.
				var eventActivity = eventActivities.FirstOrDefault();

				scopeNode.AddChild(eventActivity);

			}

		}

		// After a batch, the cookie advances to the enumerator's position so the next call resumes
		// there. Without a batch, the incoming cookie is returned unchanged.
		if (_azureAdBatchProvider.Current != null)
		{
			if (azureAdChangeEnumeratorWithCookie.Cookie != null)
			{
				deserializedCookie = azureAdChangeEnumeratorWithCookie.Cookie;
			}
		}

		// The service record cookie is passed through as received; only the Teams part is
		// replaced.
		scopeNode.SetAttribute(ActivityItemAttributes.Cookie, TeamsCommonCookie.Serialize(new TeamsCommonCookie { TeamsCookie = TeamsCookie.Serialize(deserializedCookie), ServiceRecordCookie = commandParameters.Cookie?.ServiceRecordCookie }));

		// Stays false when the provider has never yielded a batch.
		if (_azureAdBatchProvider.Current != null)
		{
			hasMoreData = _azureAdBatchProvider.Current.MoreData;
		}

		scopeNode.SetAttribute(ActivityItemAttributes.HasMoreData, hasMoreData);

		return new DataResponse(scopeNode, hasMoreData);
	}

	public override void Dispose()
	{
		if (_azureAdBatchProvider != null)
		{
			_azureAdBatchProvider.Dispose();
		}

		if (azureAdChangeEnumeratorWithCookie != null)
		{
			azureAdChangeEnumeratorWithCookie.Dispose();
		}
	}
}
