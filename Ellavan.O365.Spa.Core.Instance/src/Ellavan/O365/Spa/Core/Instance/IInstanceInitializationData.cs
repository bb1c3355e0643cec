/*
 * Bundles, as read-only properties, everything an instance is given when it is initialized: the
 * configuration root node and console settings, the managed object, licensing, user-agent
 * processing, omit and source holders, audit record writing and classification, caching, health
 * data and audit archive data. Several dependencies arrive as creation policies or Func delegates,
 * so the consumer decides when those objects are built instead of receiving them ready-made.
 */
using System;
using Ellavan.AuditCore;
using Ellavan.O365.Spa.Core.Audit;
using Ellavan.O365.Spa.Core.AuditArchive;
using Ellavan.O365.Spa.Core.Configurations;
using Ellavan.O365.Spa.Core.Configurations.Nodes;
using Ellavan.O365.Spa.Core.DataClassification;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations.Nodes;
using Ellavan.Spa.Common.Core.License;
using Ellavan.Spa.Common.Data;
using Ellavan.O365.SharePoint.Interfaces.Notifications;
using Ellavan.Spa.Common.UserAgent.Interfaces;
using Ellavan.Spa.Common.Core.Health;
using Ellavan.O365.SharePoint.Interfaces.ManagementApi;

namespace Ellavan.O365.Spa.Core.Instance
{
	public interface IInstanceInitializationData
	{
		IRootNode RootNode { get; }

		/// <summary>
		/// Invoked by the consumer to obtain a config server; every invocation runs the delegate
		/// again.
		/// </summary>
		Func<IConfigServer> ConfigServerFactory { get; }

		Func<IConfigSubscriptionsMgr> SubscriptionsManagerFactory { get; }

		IConsoleConfiguration ConsoleConfiguration { get; }

		ManagedObject ManagedObject { get; }

		Func<string> GetItemValueFunc { get; }

		ILicenseManager LicenseManager { get; }

		IUserAgentProcessor<string> UserAgentProcessor { get; }

		IOmitHolder<SpDocumentOmitList> OmitHolder { get; }

		ISpSourceHolder SpSourceHolder { get; }

		ICreationPolicy<IAuditRecordClassifier> ClassifierFactory { get; }

		IFileDataSetWriter<AuditRecord> AuditRecordWriter { get; }

		ICreationPolicy<IManagedObjectNode> ManagedObjectNodeFactory { get; }

		IContextCreationPolicy<IManagedObjectConfiguration, IManagedObjectNode> ManagedObjectConfigurationFactory { get; }
		
		CacheDataManager CacheDataManager { get; }

		IHealthDataProvider HealthProvider { get; }

		AuditArchiveDataFactory AuditArchiveDataFactory { get; }
	}
}
