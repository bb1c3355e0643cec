/*
 * Recomputes nested categories for every folder above a set of new file server objects. Update
 * expands each file path and each folder path into its parent folders through the path splitter,
 * collecting each folder once in a set. It then calls the base UpdateCategories on every folder,
 * from the longest path to the shortest. The base constructor receives the procedure names that
 * read file server plan categories and write nested categories.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Ellavan.CommonAPI.Common;
using Ellavan.CommonAPI.Interfaces;
using Ellavan.DataClassification;
using Ellavan.DataClassification.Core;

namespace Ellavan.DDC.FileServersCore
{
	public class FileServersDataDiscoveryNestedCategoriesUpdater : DataDiscoveryNestedCategoriesUpdater
	{
		private IFolderPathSplitter _folderPathSplitter;

		private IFolderPathSplitter FolderPathSplitter => this._folderPathSplitter;

		public FileServersDataDiscoveryNestedCategoriesUpdater(
			DataDiscoveryConfiguration configuration,
			ICancellationSource cancellationSource,
			SqlConnection connection,
			IFolderPathSplitter folderPathSplitter,
			ILogWriter logWriter
		) : base(configuration, cancellationSource, connection, logWriter, "[dbo].[getDC_FSMonitoringPlanCategories]", "[dbo].[dc_UpdateFSNestedCategories]")
		{
			this._folderPathSplitter = folderPathSplitter;
		}

		public override void Update(HashSet<DataClassificationPathCache> dataObjects)
		{
			this.LogWriter.TraceInformation(@"Updating nested categories for set of {0} data objects", dataObjects.Count);

			// The set removes shared ancestors, so two files in the same folder send that folder
			// to UpdateCategories only once.
			var folderPaths = new HashSet<string>();

			// Files go in before folders, but the order does not change the result, because
			// everything lands in one set that is sorted afterwards.
			foreach (var dataObject in dataObjects.Where(dataClassificationPathCache => dataClassificationPathCache.Type == DataObjectType.File))
			{
				AddParentFolders(
					folderPaths,
					this.FolderPathSplitter.SplitFile(dataObject.Path));
			}

			foreach (var dataObject in dataObjects.Where(dataClassificationPathCache => dataClassificationPathCache.Type == DataObjectType.Folder))
			{
				AddParentFolders(
					folderPaths,
					this.FolderPathSplitter.SplitFolder(dataObject.Path));
			}

			this.LogWriter.TraceInformation(@"Updating categories of {0} folders", folderPaths.Count);

			// Longer paths come first, so a path ending in \a\b is updated before one ending in
			// \a, as it is longer. Paths of equal length keep no defined order relative to each
			// other.
			var sortedFolderPaths = folderPaths.OrderByDescending(folderPath => folderPath.Length);

			using (new TimeDiagnostic(this.LogWriter, null))
			{
				foreach (var folderPath in sortedFolderPaths)
				{
					this.UpdateCategories(folderPath);
				}
			}
		}

		private void AddParentFolders(HashSet<string> folderPaths, IEnumerable<string> parentFolderPaths)
		{
			// Paths already in the set are skipped, so each folder is stored once however many
			// objects share it.
			foreach (var folderPath in parentFolderPaths.Where(folderPath => !folderPaths.Contains(folderPath)))
			{
				folderPaths.Add(folderPath);
			}
		}
	}
}
