/*
 * Two ways to reach a collector's reporting-settings node under the meta-information collectors
 * branch. CollectorMetaInformationNode builds an absolute path from the collector id and fetches
 * the node from the config server on each call. CollectorMetaInformationNode2 looks the child up
 * on a collector node it was given. The first holds no node, so its Dispose does nothing, while
 * the second disposes its node only when it owns it.
 */
using System;
using Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes;
using Ellavan.AuditCore;

namespace Ellavan.Spa.Common.Core.Configurations.Nodes
{
	public class CollectorMetaInformationNode : ICollectorMetaInformationNode, IDisposable
	{
		private static readonly string MetaInformationCollectorsPath = NodeExtensions.BuildPath(
			Root.Name,
			Root.MetaInformation.Name,
			Root.MetaInformation.Collectors.Name);

		private readonly IConfigServer configServer;
		private readonly string collectorPath;
		private readonly string collectorId;

		public CollectorMetaInformationNode(IConfigServer configServer, string collectorId)
		{
			this.configServer = configServer;
			this.collectorId = collectorId;
			// For collector id "c1" this is the collectors path plus "c1"; the reporting-settings
			// segment is appended at each call.
			collectorPath = NodeExtensions.BuildPath(MetaInformationCollectorsPath, collectorId);
		}

		public IACNode GetReportingSettingsNode()
		{
			var reportingSettingsNodePath = NodeExtensions.BuildPath(collectorPath, Root.MetaInformation.Collectors.Item.ReportingSettings.Name);
			return configServer.RetrieveByPath(reportingSettingsNodePath);
		}

		public void Dispose()
		{
		}
	}

	public sealed class CollectorMetaInformationNode2 : ICollectorMetaInformationNode, IDisposable
	{
		private IACNode source;
		private bool ownsNode;

		public CollectorMetaInformationNode2(IACNode source, bool ownsNode)
		{
			if (source == null)
				throw new ArgumentNullException("source");

			this.source = source;
			this.ownsNode = ownsNode;
		}

		public IACNode GetReportingSettingsNode()
		{
			return source.CheckChildByName(Root.MetaInformation.Collectors.Item.ReportingSettings.Name);
		}

		public void Dispose()
		{
			// The class is sealed and has no finalizer, so no Dispose(bool) pattern is needed
			// here.
			if (ownsNode) source.Dispose();
		}
	}
}
