/*
 * Two ways to reach the SPA SIT configuration under collectors settings. CollectorSettingsNode
 * fetches it by absolute path from the config server and may get null when it is absent.
 * CollectorSettingsNode2 looks up the child of a collectors-settings node it was given. Only the
 * second holds a node, and it disposes that node only when it owns it.
 */
using System;
using Ellavan.AuditCore;

namespace Ellavan.Spa.Common.Core.Configurations.Nodes
{
	public class CollectorSettingsNode : ICollectorSettingsNode, IDisposable
	{
		private readonly IConfigServer configServer;

		public CollectorSettingsNode(IConfigServer configServer)
		{
			this.configServer = configServer;
		}

		public IACNode GetRiskAssessmentConfigurationNode()
		{
			// Only the server-backed class offers the risk-assessment node.
			return configServer.RetrieveByPathIfExists(Interfaces.Nodes.Root.CollectorsSettings.SpaCollectorSettingsNode.SpaSitConfiguration.RiskAssessmentConfiguration.Path);
		}

		public IACNode GetConfigurationNode()
		{
			return configServer.RetrieveByPathIfExists(Interfaces.Nodes.Root.CollectorsSettings.SpaCollectorSettingsNode.SpaSitConfiguration.Path);
		}

		/// <summary>
		/// The class holds only a server reference, so there is nothing to release.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}

	public class CollectorSettingsNode2 : ICollectorSettingsNode, IDisposable
	{
		private readonly IACNode source;
		private readonly bool ownsNode;

		public CollectorSettingsNode2(IACNode source, bool ownsNode)
		{
			if (source == null)
				throw new ArgumentNullException("source");

			this.source = source;
			this.ownsNode = ownsNode;
		}

		protected virtual void Dispose(bool disposing)
		{
			if (!disposing)
				return;

			if (ownsNode) Source.Dispose();
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		public IACNode GetConfigurationNode()
		{
			// The lookup is made relative to the wrapped node rather than by absolute path.
			return Source.CheckChildByName(Interfaces.Nodes.Root.CollectorsSettings.SpaCollectorSettingsNode.SpaSitConfiguration.Name);
		}

		protected IACNode Source { get { return source; } }
	}
}
