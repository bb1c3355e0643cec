namespace Ellavan.Spa.Services.SpaService.Tasks.BackgroundTaskManager
{
	using System;
	using Ellavan.Spa.Common.Core;
	using Ellavan.Spa.Common.Core.Configurations;
	using Ellavan.Spa.Common.Core.License;
	using Ellavan.Spa.Common.Core.Tasks;
	using Ellavan.Spa.Core.Audit;
	using Ellavan.Spa.Core.AuditArchive;
	using Ellavan.Spa.Core.Configurations;
	using Ellavan.SharePoint.Audit.Services.Interfaces;

	internal class Parameters
	{
		private IManagedObjectConfiguration managedObjectConfiguration;

		private IConsoleConfiguration consoleConfiguration;

		private CacheDataManager cacheDataManager;

		private IManagedObject managedObject;

		private Func<string> getItemValueFunc;

		private ILicenseManager licenseManager;

		private EventFileWriterHolder eventWriters;

		private HealthProviderProxy healthProvider;

		private AuditArchiveManager auditArchiveManager;

		private HostItemKey itemKey;

		private HostConfigurationManager<HostItemKey, SpaServiceConfiguration> hostConfigurationManager;

		public IManagedObjectConfiguration ManagedObjectConfiguration
		{
			get => this.managedObjectConfiguration;
			set => this.managedObjectConfiguration = value;
		}

		public IConsoleConfiguration ConsoleConfiguration
		{
			get => this.consoleConfiguration;
			set => this.consoleConfiguration = value;
		}

		public CacheDataManager CacheDataManager
		{
			get => this.cacheDataManager;
			set => this.cacheDataManager = value;
		}

		public IManagedObject ManagedObject
		{
			get => this.managedObject;
			set => this.managedObject = value;
		}

		public Func<string> GetItemValueFunc
		{
			get => this.getItemValueFunc;
			set => this.getItemValueFunc = value;
		}

		public ILicenseManager LicenseManager
		{
			get => this.licenseManager;
			set => this.licenseManager = value;
		}

		public EventFileWriterHolder EventWriters
		{
			get => this.eventWriters;
			set => this.eventWriters = value;
		}

		public HealthProviderProxy HealthProvider
		{
			get => this.healthProvider;
			set => this.healthProvider = value;
		}

		public AuditArchiveManager AuditArchiveManager
		{
			get => this.auditArchiveManager;
			set => this.auditArchiveManager = value;
		}

		public HostItemKey ItemKey
		{
			get => this.itemKey;
			set => this.itemKey = value;
		}

		public HostConfigurationManager<HostItemKey, SpaServiceConfiguration> HostConfigurationManager
		{
			get => this.hostConfigurationManager;
			set => this.hostConfigurationManager = value;
		}

	}
}
