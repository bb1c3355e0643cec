/*
 * Stores and reads the outcome of a membership collection as a JSON file in a given directory,
 * which the health check reads to decide whether collection must run again.
 */
using System.IO;
using Ellavan.Auditing;
using Ellavan.Auditing.AccountImport;
using Ellavan.Auditing.AuditDataModel;
using Ellavan.Auditing.ExtensionMethods;
using Ellavan.Auditing.Services;
using Ellavan.Auditing.Workflow;
using Ellavan.AuditCore.ConfigServer;
using Ellavan.AuditCore.Node;
using Ellavan.Common;
using Ellavan.Common.Services;
using Ellavan.Common.Services.ActiveDirectory;
using Ellavan.O365.AzureAd.Archive;
using Ellavan.O365.AzureAd.Snapshot;
using Ellavan.O365.AzureAd.States;
using Ellavan.O365.AzureAdResources;
using Ellavan.O365.CloudServices;

namespace Ellavan.O365.AzureAd.Snapshot
{
    /// <summary>
    /// Only the collection result is persisted.
    /// </summary>
    public class MembershipCollectionMetadata
    {
        public CollectionResult CollectionResult { get; set; }
    }

	public class MembershipCollectionMetadataManager
	{
		/// <summary>
		/// A fixed name, so Save and Load on the same directory use the same file.
		/// </summary>
		public const string FileName = "MembershipCollectionMetadata.json";

		private readonly string filePath;

		private readonly ISettingsStorage<MembershipCollectionMetadata> storage
			= new SettingsFileStorage<MembershipCollectionMetadata>(
				new Common.Services.IO.Serialization.Json.JsonStreamSerializer<MembershipCollectionMetadata>());

		public MembershipCollectionMetadataManager(string directory)
		{
			filePath = Path.Combine(directory, FileName);
		}

		public void Save(MembershipCollectionMetadata settings)
		{
			storage.Save(filePath, settings);
		}

		public MembershipCollectionMetadata Load()
		{
			// When the file cannot be loaded, a Failed result is returned instead of null, so
			// callers treat a missing or unreadable file as a failed collection.
			if (!storage.TryLoad(filePath, out var settings))
			{
				settings = new MembershipCollectionMetadata
				{
					CollectionResult = CollectionResult.Failed
				};
			}

			return settings;
		}
	}	
}
