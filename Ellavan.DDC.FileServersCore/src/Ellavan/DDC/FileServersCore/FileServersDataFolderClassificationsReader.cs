/*
 * Pushes classifications from folders and batch objects up to each of their ancestor folder paths.
 * Read deduplicates the folders and keys them by PageUrl. It then handles two groups in turn:
 * known folders whose path is already in the missing-object cache, and every batch object. For
 * each item, the code splits its path into cumulative ancestor paths. Ancestors present in the
 * folder dictionary get the item's classifications merged into the folder object in place.
 * Ancestors absent from it are recorded or merged in the missing-object cache, which outlives each
 * Read call, is handed to the MissingFoldersReader built in the constructor, and is emptied only
 * by Dispose.
 */
namespace Ellavan.DDC.FileServersCore
{
	using System;
	using System.Collections.Generic;
	using Ellavan.CommonAPI.Interfaces;
	using Ellavan.DataClassification;
	using Ellavan.DataClassification.Core;
	using System.Linq;

	public class FileServersDataFolderClassificationsReader : IDataFolderClassificationsReader, IDisposable
	{
		private readonly static DataObjectPathEqualityComparer _dcFolderEqualityComparer = new DataObjectPathEqualityComparer();

		/// <summary>
		/// Keyed by ancestor path; holds classifications gathered for paths with no matching known
		/// folder.
		/// </summary>
		private readonly Dictionary<string, MissingObjectCache> _missingObjects;

		private IFolderPathSplitter _folderPathSplitter;

		private IMissingFoldersReader _missingFoldersReader;


		private readonly ILogWriter _logWriter;

		public FileServersDataFolderClassificationsReader(ILogWriter logWriter)
		{
			// Ignoring case here matches the folder dictionary built in Read, so the same path in
			// either casing hits one entry.
			_missingObjects = new Dictionary<string, MissingObjectCache>(StringComparer.OrdinalIgnoreCase);

			SetMissingFoldersReader(new MissingFoldersReader(GetMissingObjects(), logWriter));
			SetFolderPathSplitter(new FileServersFolderPathSplitter());

			_logWriter = logWriter;
		}

		private Dictionary<string, MissingObjectCache> GetMissingObjects()
			=> _missingObjects;

		private IFolderPathSplitter GetFolderPathSplitter()
			=> _folderPathSplitter;

		private void SetFolderPathSplitter(IFolderPathSplitter folderPathSplitter)
		{
			_folderPathSplitter = folderPathSplitter;
		}

		public IMissingFoldersReader MissingFoldersReader
			=> _missingFoldersReader;

		private void SetMissingFoldersReader(IMissingFoldersReader missingFoldersReader)
		{
			_missingFoldersReader = missingFoldersReader;
		}


		private ILogWriter GetLogWriter()
			=> _logWriter;

		public void Read(IEnumerable<DataClassificationObject> dcFolders, IEnumerable<DataClassificationObject> batchObjects)
		{
			// Distinct runs first because ToDictionary throws when two folders share a PageUrl
			// key.
			var dcFoldersDictionary = dcFolders.Distinct(_dcFolderEqualityComparer).ToDictionary(f => f.PageUrl, StringComparer.OrdinalIgnoreCase);

			ProcessDcFolders(dcFoldersDictionary);

			ProcessBatchObjects(dcFoldersDictionary, batchObjects);
		}


		private void ProcessDcFolders(IDictionary<string, DataClassificationObject> dcFoldersDictionary)
		{
			// The count is taken before any folder or batch object is processed, so it reflects
			// the cache as left by earlier Read calls.
			GetLogWriter().TraceInformation("Found {0} missing folders", GetMissingObjects().Count);

			foreach (var dataFolder in dcFoldersDictionary.Values.Where(IsMissingFolder))
			{
				// SplitFolder's list ends with the folder's own path, so that entry is merged as
				// an existing parent too.
				var splittedPath = GetFolderPathSplitter().SplitFolder(dataFolder.PageUrl).ToList();

				ProcessMissingFolders(dcFoldersDictionary, dataFolder, splittedPath);
			}
		}

		private bool IsMissingFolder(DataClassificationObject dataClassificationObject)
		{
			return GetMissingObjects().ContainsKey(dataClassificationObject.PageUrl);
		}

		private void UpdateMissingFolder(DataClassificationObject dcFolder, string objectPath)
		{
			// First sighting stores the object's classifications as they are, with no merging.
			if (!GetMissingObjects().ContainsKey(objectPath))
			{
				var missingObject = new MissingObjectCache
				{
					Classifications = dcFolder.Classifications,
				};

				GetMissingObjects().Add(objectPath, missingObject);

				return;
			}

			var dcObjectInCache = GetMissingObjects()[objectPath];

			// A known path is rewritten only when the object brings a classification the cache
			// does not yet hold.
			if (!HasNewClassifications(dcFolder, dcObjectInCache.Classifications))
			{
				return;
			}
			GetMissingObjects()[objectPath].Classifications = Union(GetMissingObjects()[objectPath].Classifications, dcFolder);
		}

		private bool HasNewClassifications(DataClassificationObject dataClassificationObject,
			IEnumerable<int> classifications)
		{
			return UnionDataClassifications.HasNewClassifications(dataClassificationObject, classifications);
		}

		private string WriteSerializedTraceLogs(DataClassificationObject dcObject)
		{
			const string separator = ",";
			// Classifications 3 and 7 give "3,7".
			return string.Join(separator, dcObject.Classifications.Select(cl => cl.ToString()).ToArray());
		}

		private void ProcessBatchObjects(IDictionary<string, DataClassificationObject> dictionary, IEnumerable<DataClassificationObject> batchObjects)
		{
			// files or folders
			foreach (var dcFile in batchObjects)
			{
				var splittedPath = GetFolderPathSplitter().SplitFile(dcFile.PageUrl).ToList();

				ProcessMissingFolders(dictionary, dcFile, splittedPath);
			}
		}

		/// <summary>
		/// Split paths are cumulative and distinct, so ToDictionary does not meet duplicate keys
		/// here.
		/// </summary>
		private Dictionary<string, DataClassificationObject> ExistingParentFolders(IDictionary<string, DataClassificationObject> dcFoldersDictionary, IEnumerable<string> splittedPath)
		{
			return splittedPath.Where(dcFoldersDictionary.ContainsKey)
			          .ToDictionary(s => s, s => dcFoldersDictionary[s]);
		}

		private IEnumerable<string> MissingParentFolders(IDictionary<string, DataClassificationObject> dcFoldersDictionary, IEnumerable<string> splittedPath)
		{
			return splittedPath.Where(s => !dcFoldersDictionary.ContainsKey(s));
		}

		private void ProcessMissingFolders(IDictionary<string, DataClassificationObject> dcFoldersDictionary, DataClassificationObject dataFolder, List<string> splittedPath)
		{
			// Known ancestors are changed directly on their DataClassificationObject, so callers
			// holding those folder objects see the merged classifications.
			foreach (var parentPath in ExistingParentFolders(dcFoldersDictionary, splittedPath))
			{
				Union(parentPath.Value, dataFolder);
			}

			foreach (var missingSplittedPath in MissingParentFolders(dcFoldersDictionary, splittedPath))
			{
				UpdateMissingFolder(dataFolder, missingSplittedPath);
			}
		}

		private IEnumerable<int> Union(IEnumerable<int> eisting, DataClassificationObject dcFolder)
		{
			return UnionDataClassifications.Union(eisting, dcFolder);
		}

		private void Union(DataClassificationObject dcObjectInCache, DataClassificationObject dcObject)
		{
			// ToList materialises the union so the stored value is a list, not a lazy query over
			// the old collection.
			dcObjectInCache.Classifications = Union(dcObjectInCache.Classifications, dcObject).ToList();
		}

		public void Dispose()
		{
			// The same dictionary was given to the MissingFoldersReader, so its view of missing
			// folders is emptied too.
			GetMissingObjects().Clear();
		}
	}
}
