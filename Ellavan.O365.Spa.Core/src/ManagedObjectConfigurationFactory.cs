/*
 * Builds the file paths for one managed object's configuration, writes default text into those
 * files, and returns the resulting configuration wrapped in a thread-safe decorator.
 * BuildParameters joins the managed-objects folder with default file names that
 * GetDefaultParameters reads from resource strings. The user agent patterns path is the exception:
 * it is rooted in the product-wide configuration path instead. CreateConfiguration overwrites the
 * default files and the tenants file while holding the lock policy. EnsureFilesExist writes only
 * the files that are missing and takes no lock.
 */
using System.IO;
using System.Text;

using Ellavan.O365.Spa.Core;
using Ellavan.O365.Spa.Core.Configurations;
using Ellavan.O365.Spa.Core.Configurations.Nodes;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;

internal sealed class ManagedObjectConfigurationFactory
{
	#region Fields

	private readonly IManagedObjectNode managedObjectNode;
	private readonly string managedObjectsPath;
	private readonly string account;

	/// <summary>
	/// Holds the bare file names and the UTF-8 encoding that BuildParameters combines with folders.
	/// As a field initializer it runs once for each instance, before the constructor body, and only
	/// its file names and Encoding are ever read.
	/// </summary>
	private readonly ManagedObjectConfiguration.Parameters defaultParameters = GetDefaultParameters();

	#endregion Fields

	#region Constructor

	/// <summary>
	/// Only stores its arguments. A null managedObjectsPath fails later, in BuildParameters, where
	/// Path.Combine throws ArgumentNullException.
	/// </summary>
	public ManagedObjectConfigurationFactory(IManagedObjectNode managedObjectNode, string managedObjectsPath,
		string account)
	{
		this.managedObjectNode = managedObjectNode;
		this.managedObjectsPath = managedObjectsPath;
		this.account = account;
	}

	#endregion Constructor

	#region Methods

	/// <summary>
	/// Every default file and the tenants file is written with fresh content, so earlier edits to
	/// those files are replaced. The configuration is constructed before the lock is released, so
	/// no other holder of the same policy can change the files between the writes and the
	/// construction. The same monitor goes to the configuration and to the decorator, so all three
	/// share one lock.
	/// </summary>
	public IManagedObjectConfiguration CreateConfiguration(ILockPolicy fileAccessMonitor)
	{
		ManagedObjectConfiguration.Parameters parameters = BuildParameters();
		IManagedObjectConfiguration managedObjectConfiguration;

		// The using block disposes the AutoLock when the block exits, including when a write
		// throws partway through the list.
		using (new AutoLock(fileAccessMonitor))
		{
			WriteFile(parameters.ExcludedItemLocationsFileName, Resources2.TextResource26());
			WriteFile(parameters.SpSourcePatternsFileName, Resources2.TextResource40());
			WriteFile(parameters.ExcludedViewItemLocationsFileName, Resources2.TextResource30());
			WriteFile(parameters.ExcludedSitItemLocationsFileName, Resources2.TextResource28());
			WriteFile(parameters.ExcludedSitSiteCollectionsFileName, Resources2.TextResource27());
			WriteFile(parameters.ExcludedAicSiteCollectionsFileName, Resources2.TextResource24());
			WriteFile(parameters.ExcludedAccountsFileName, Resources2.TextResource29());
			WriteFile(parameters.ExcludedEventLogFileName, Resources2.TextResource25());
			WriteFile(parameters.UserAgentPatternsFileName, Resources2.TextResource55());
			WriteFile(parameters.AicRightsMapFileName, Resources2.TextResource03());
			WriteFile(parameters.IncludedSitSharingLinkContentTypesFileName, Resources2.TextResource21());
			WriteFile(parameters.ScRequestModeFileName, Resources2.TextResource41());
			// Unlike the other files, the tenants file gets no resource text. It is saved from an
			// empty TenantsInfo with parameters.Encoding.
			WriteTenantsFile(parameters.TenantsFileName, parameters.Encoding);

			managedObjectConfiguration = new ManagedObjectConfiguration(parameters, fileAccessMonitor);
		}

		// Callers receive the decorator, not the inner configuration, so later access to it goes
		// through the shared fileAccessMonitor.
		return new ManagedObjectConfigurationThreadSafeDecorator(managedObjectConfiguration, fileAccessMonitor);
	}

	/// <summary>
	/// Static, so it takes parameters built elsewhere, for example by BuildParameters. Unlike
	/// CreateConfiguration, it keeps existing files, takes no lock and does not write the tenants
	/// file.
	/// </summary>
	public static void EnsureFilesExist(ManagedObjectConfiguration.Parameters parameters)
	{
		EnsureFile(parameters.SpSourcePatternsFileName, Resources2.TextResource40());
		EnsureFile(parameters.ExcludedItemLocationsFileName, Resources2.TextResource26());
		EnsureFile(parameters.ExcludedViewItemLocationsFileName, Resources2.TextResource30());
		EnsureFile(parameters.ExcludedSitItemLocationsFileName, Resources2.TextResource28());
		EnsureFile(parameters.ExcludedSitSiteCollectionsFileName, Resources2.TextResource27());
		EnsureFile(parameters.ExcludedAicSiteCollectionsFileName, Resources2.TextResource24());
		EnsureFile(parameters.ExcludedAccountsFileName, Resources2.TextResource29());
		EnsureFile(parameters.ExcludedEventLogFileName, Resources2.TextResource25());
		EnsureFile(parameters.ScRequestModeFileName, Resources2.TextResource41());
		EnsureFile(parameters.AicRightsMapFileName, Resources2.TextResource03());
		EnsureFile(parameters.IncludedSitSharingLinkContentTypesFileName, Resources2.TextResource21());
		EnsureFile(parameters.UserAgentPatternsFileName, Resources2.TextResource55());
	}

	/// <summary>
	/// If the file already exists, its content stays as it is. If it is absent, it is created with
	/// fileContent.
	/// </summary>
	internal static void EnsureFile(string filePath, string fileContent)
	{
		if (!FileExists(filePath))
		{
			WriteFile(filePath, fileContent);
		}
	}

	internal static bool FileExists(string filePath) => File.Exists(filePath);
	/// <summary>
	/// File.WriteAllText creates the file or overwrites it, and writes UTF-8 without a byte order
	/// mark. The Encoding parameter is used only for the tenants file.
	/// </summary>
	internal static void WriteFile(string filePath, string fileContent) => File.WriteAllText(filePath, fileContent);
	private static void WriteTenantsFile(string filePath, Encoding encoding)
		=> ManagedObjectConfiguration.SaveTenants(new TenantsInfo(), filePath, encoding);

	/// <summary>
	/// Each name is combined with managedObjectsPath, for example "C:\mo" and "x.txt" give
	/// "C:\mo\x.txt". If a default name were rooted, Path.Combine would return it unchanged.
	/// ProductInfo.Get() is called anew on each call to build the user agent patterns path.
	/// </summary>
	public ManagedObjectConfiguration.Parameters BuildParameters()
	{
		ManagedObjectConfiguration.Parameters configParams = new ManagedObjectConfiguration.Parameters
		{
			ManagedObjectNode = managedObjectNode,
			Account = account,
			ExcludedItemLocationsFileName = Path.Combine(managedObjectsPath,
				defaultParameters.ExcludedItemLocationsFileName),
			SpSourcePatternsFileName = Path.Combine(managedObjectsPath,
				defaultParameters.SpSourcePatternsFileName),
			ExcludedViewItemLocationsFileName = Path.Combine(managedObjectsPath,
				defaultParameters.ExcludedViewItemLocationsFileName),
			ExcludedAccountsFileName = Path.Combine(managedObjectsPath,
				defaultParameters.ExcludedAccountsFileName),
			ExcludedEventLogFileName = Path.Combine(managedObjectsPath,
				defaultParameters.ExcludedEventLogFileName),
			ExcludedSitSiteCollectionsFileName = Path.Combine(managedObjectsPath,
				defaultParameters.ExcludedSitSiteCollectionsFileName),
			ExcludedAicSiteCollectionsFileName = Path.Combine(managedObjectsPath,
				defaultParameters.ExcludedAicSiteCollectionsFileName),
			IncludedSitSiteCollectionsFileName = Path.Combine(managedObjectsPath,
				defaultParameters.IncludedSitSiteCollectionsFileName),
			IncludedSitSharingLinkContentTypesFileName = Path.Combine(managedObjectsPath,
				defaultParameters.IncludedSitSharingLinkContentTypesFileName),
			ScRequestModeFileName = Path.Combine(managedObjectsPath,
				defaultParameters.ScRequestModeFileName),
			ExcludedSitItemLocationsFileName = Path.Combine(managedObjectsPath,
				defaultParameters.ExcludedSitItemLocationsFileName),
			AicRightsMapFileName = Path.Combine(managedObjectsPath,
				defaultParameters.AicRightsMapFileName),
			UserAgentPatternsFileName = Path.Combine(
				ProductConfigurationHelper.GetManagedObjectsConfigurationPath(ProductInfo.Get()),
				defaultParameters.UserAgentPatternsFileName),
			TenantsFileName = Path.Combine(managedObjectsPath,
				defaultParameters.TenantsFileName),
			Encoding = defaultParameters.Encoding
		};

		return configParams;
	}

	/// <summary>
	/// Static because a field initializer cannot call instance members. Names are looked up by
	/// numeric id in ResourceStrings, and the encoding is fixed to UTF-8.
	/// </summary>
	private static ManagedObjectConfiguration.Parameters GetDefaultParameters()
	{
		var parameters = new ManagedObjectConfiguration.Parameters
		{
			ExcludedItemLocationsFileName = ResourceStrings.GetString(977387451),
			SpSourcePatternsFileName = ResourceStrings.GetString(977387475),
			ExcludedViewItemLocationsFileName = ResourceStrings.GetString(977387496),
			ExcludedAccountsFileName = ResourceStrings.GetString(977383428),
			ExcludedEventLogFileName = ResourceStrings.GetString(977383460),
			ExcludedSitItemLocationsFileName = ResourceStrings.GetString(977383489),
			ExcludedSitSiteCollectionsFileName = ResourceStrings.GetString(977383518),
			ExcludedAicSiteCollectionsFileName = ResourceStrings.GetString(977383545),
			IncludedSitSiteCollectionsFileName = ResourceStrings.GetString(977383572),
			IncludedSitSharingLinkContentTypesFileName = ResourceStrings.GetString(977383611),
			ScRequestModeFileName = ResourceStrings.GetString(977383659),
			UserAgentPatternsFileName = ResourceStrings.GetString(977383683),
			AicRightsMapFileName = ResourceStrings.GetString(977383711),
			TenantsFileName = ResourceStrings.GetString(977383728),
			Encoding = Encoding.UTF8
		};

		return parameters;
	}

	#endregion Methods
}
