/*
 * Sends state-in-time requests to a service endpoint opened once in the constructor, encoding each
 * request as a node tree and wrapping the reply in an AzureStateInTimeResponse.
 */
using System;
using Ellavan.AuditCore;
using Ellavan.Common.Services.Text;
using Ellavan.Common.Services.Time;

namespace Ellavan.O365.AzureStateInTimeDataProvider.Client
{
	public class AzureStateInTimeClient : IDisposable
	{
		private IRequestProcessor processor;

		public AzureStateInTimeClient()
		{
			Initialize();
		}

		private void Initialize()
		{
			processor = CServiceClient.OpenACService(AttributeNames.Lookup2(470877265));
		}

		public AzureStateInTimeResponse SendRequest(AzureStateInTimeRequest request)
		{
			// The node is disposed after ProcessRequest returns, so the response has to carry the
			// processor's own reply.
			using (IACNode node = ACNodeFactory.CreateNode(request.Operation))
			{
				node.SetType(AttributeNames.Lookup2(470877302));
				node.SetAttribute(AttributeNames.Lookup2(470877280), 1000);
				// A non-null cookie marks a continuation: only the hex cookie is sent, and the
				// plan, scope and timestamp are left out.
				if (request.Cookie != null)
				{
					node.SetAttribute(AttributeNames.Lookup2(470877200), StringUtils.ToHexString(request.Cookie));
				}
				else
				{
					node.SetAttribute(AttributeNames.Lookup2(470877191), request.MonitoringPlan.ToString());
					node.SetAttribute(AttributeNames.Lookup2(470877247), request.Scope.ToString());
					if (request is DirectoryObjectRequest directoryObjectRequest)
					{
						// The timestamp is converted to UTC before being written as ISO 8601.
						node.SetAttribute(AttributeNames.Lookup2(470877227), directoryObjectRequest.SessionTimestamp.ToUniversalTime().DateTimeToIso8601String());
					}
				}
				// Guid.Empty means no session, and then no session child is added.
				if (request.Session != Guid.Empty)
				{
					IACNode sessionNode = ACNodeFactory.CreateNode(AttributeNames.Lookup2(470877381));
					sessionNode.SetAttribute(AttributeNames.Lookup2(470877387), request.Session);
					node.AddChild(sessionNode);
				}
				return new AzureStateInTimeResponse(processor.ProcessRequest(node));
			}
		}

		public void Dispose()
		{
			(processor as IDisposable)?.Dispose();
		}
	}
}
