/*
 * Answers a get-service-records command with one batch of Teams service records read from the
 * short-term archive. GetServiceRecordCommandParametersReader parses the parameters, and the
 * monitoring plan and scope select the AzureAdSettings whose archive path locates the logs. A
 * ServiceRecordCookie resumes reading where the previous response stopped, or starts at the From
 * time. The response carries the converted record nodes, a combined cookie that passes the Teams
 * cookie through unchanged, and the more-data flag.
 */
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.AuditCore;
using Ellavan.CoreTransport.Services;
using Ellavan.CoreTransport.Services.Logs.Model;
using Ellavan.CoreTransport.Services.Logs.Providers;
using Ellavan.CoreTransport.Services.Logs.Providers.Batch;
using Ellavan.Common.Messaging;
using Ellavan.O365.AzureActivityDataProvider.Teams;
using Ellavan.O365.AzureAd;
using Ellavan.O365.AzureAd.ConfigurationServerHelpers;
using System.Diagnostics;
using System.Threading;

namespace Ellavan.O365.AzureActivityDataProvider.CoreTransport
{
	public class CommandGetServiceRecordsProcessor : CommandHandler
	{
		public override Lifetime Lifetime
		{
			get { return Lifetime.Transient; }
		}

		protected override DataResponse CreateResponseCore(Command command, CancellationToken cancellationToken)
		{
			Trace.TraceInformation("Received 'Get Activities' command");

			var commandParametersReader = new GetServiceRecordCommandParametersReader();
			ServiceRecordParametersContainer commandParameters = commandParametersReader.ReadCommandParameters(command);

			return InvokeCommand(commandParameters);
		}

		public DataResponse InvokeCommand(ServiceRecordParametersContainer parametersContainer)
		{
			ServiceRecordCookie cookie = null;
			IACNode response = ACNodeFactory.CreateNode(WorkflowComponentConstants.CommandElementNameNetExchangeAuditServiceResponse, ExecutionResultXmlTags.xmlTagWorkflowComponentResult);

			var provider = new AzureAdConfigurationProvider(parametersContainer.MonitoringPlan, parametersContainer.ScopeId);
			AzureAdSettings settings = provider.GetConfiguration();
			// A cookie in the request resumes the enumeration; without one, the enumeration starts
			// at the requested From time.
			if (parametersContainer.Cookie != null && parametersContainer.Cookie.ServiceRecordCookie != null)
			{
				cookie = ServiceRecordCookie.Deserialize(parametersContainer.Cookie.ServiceRecordCookie);
			}
			else
			{
				cookie = new ServiceRecordCookie{From = parametersContainer.From};
			}
			var logsPath = settings.CommonSettings.AuditArchive.ShortTermArchivePath;

			var enumerator = new ServiceRecordEnumerator(new RepositoryTeamsPathManager(logsPath, parametersContainer.ScopeId, new AzureAdScopeNamingHandlerExternal(logsPath)).GetLogsPath(), cookie);
			// The batch size is fixed at 1000 records.
			var dataProvider = new ServiceRecordBatchedProvider(enumerator, 1000);

			bool moreData = false;
			// Only the first batch is read, so one response holds at most one batch; the rest is
			// signalled through MoreData and the cookie.
			if (dataProvider.MoveNext())
			{
				foreach (var serviceRecord in dataProvider.Current.Data)
				{
					var node = ServiceRecordNodeConverter.ConvertToNode(serviceRecord);
					response.AddChild(node);
				}
			}

			// The cookie is read from the enumerator after the batch, so it records the position
			// after this response's records.
			cookie = enumerator.Cookie;

			response.SetAttribute(WorkflowComponentConstants.AttribNameResponseCookie,
				TeamsCommonCookie.Serialize(
						new TeamsCommonCookie()
						{
							ServiceRecordCookie = ServiceRecordCookie.Serialize(cookie),
							TeamsCookie = parametersContainer.Cookie?.TeamsCookie
						}));

			// When there is no current batch, moreData stays false.
			if (dataProvider.Current != null)
			{
				moreData = dataProvider.Current.MoreData;
			}

			Trace.TraceInformation("The response contains {0} Service Logs", response.ChildCount);
			response.SetAttribute(WorkflowComponentConstants.AttribNameResponseMoreData, moreData);
			return new DataResponse(response, moreData);
		}
	}
}
