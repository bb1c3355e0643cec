using System.Collections.Generic;
using System.Linq;
using Ellavan.Common.Sit.IO;

namespace Ellavan.Common.Sit.Sessions.Catalog
{
    /// <summary>
    /// Represents a base implementation of an catalog providing folder-as-item functionality.
    /// </summary>
    /// <typeparam name="TKey">The type of the key.</typeparam>
    /// <typeparam name="TItem">The type of the item.</typeparam>
    public abstract class FolderCatalog<TKey, TItem> : ICatalog<TKey, TItem>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FolderCatalog{TKey, TItem}"/> class.
        /// </summary>
        /// <param name="path">The catalog path.</param>
        /// <param name="fileOperators">The file operations implementation.</param>
        public FolderCatalog(string path, IFileOperators fileOperators)
        {
            // An empty base path is rejected because Path.Combine with it would resolve item
            // folders relative to the current directory.
            this.path = Throw.IfNullOrEmptyElseReturn(path, nameof(path));
            this.fileOperators = Throw.IfNullElseReturn(fileOperators, nameof(fileOperators));
        }

        /// <summary>
        /// Gets a dictionary of key/item pairs known to this instance.
        /// </summary>
        public IDictionary<TKey, TItem> Items => GetItemsCore();

        /// <summary>
        /// Ensures an item exists and returns it.
        /// </summary>
        /// <param name="key">The key of the item to create.</param>
        /// <returns>The created item.</returns>
        public TItem Create(TKey key)
        {
            return CreateCore(key);
        }

        /// <summary>
        /// Ensures an item does not exist.
        /// </summary>
        /// <param name="key">The key of the item to delete.</param>
        public void Delete(TKey key)
        {
            DeleteCore(key);
        }

        /// <summary>
        /// Removes the whole catalog folder, including every item folder, recursively; when the
        /// folder is absent this does nothing.
        /// </summary>
        internal virtual void Delete()
        {
            if (fileOperators.Directory.Exists(path))
            {
                fileOperators.Directory.Delete(path, true);
            }
        }

        /// <summary>
        /// Returns an enumerable collection of key/value pairs containing the keys
        /// of existing folders in the <see cref="path"/> converted to <typeparamref name="TKey"/> objects
        /// and their respective paths that are known to this instance.
        /// </summary>
        protected IEnumerable<KeyValuePair<TKey, string /* path */>> GetKeyToFolderPairs()
        {
            // A missing base folder yields an empty sequence rather than throwing, so Items on a
            // fresh catalog is an empty dictionary.
            if (fileOperators.Directory.Exists(path))
            {
                foreach (var folderPath in fileOperators.Directory.GetDirectories(path))
                {
                    TKey key;
                    // Folders whose names fail to convert are skipped silently, so unrelated
                    // folders under the base path never appear as items.
                    if (TryConvertFolderNameToKey(fileOperators.Path.GetFileName(folderPath), out key))
                    {
                        yield return new KeyValuePair<TKey, string>(key, folderPath);
                    }
                }
            }
        }

        /// <summary>
        /// Collects existing items.
        /// </summary>
        /// <returns>A collection of existing items.</returns>
        protected virtual IDictionary<TKey, TItem> GetItemsCore()
        {
            // ToDictionary throws if two folder names convert to the same key, so
            // TryConvertFolderNameToKey and ConvertKeyToFolderName should map one-to-one.
            return GetKeyToFolderPairs()
                .ToDictionary(pair => pair.Key, pair => CreateItem(pair.Value));
        }

        /// <summary>
        /// Returns a created item.
        /// </summary>
        protected virtual TItem CreateCore(TKey key)
        {
            // Nothing is written to disk here; whether the folder exists after Create depends
            // entirely on CreateItem.
            return CreateItem(GetPath(key));
        }

        /// <summary>
        /// Deletes the folder corresponding to the specified key, if it exists.
        /// </summary>
        protected virtual void DeleteCore(TKey key)
        {
            // The local path shadows the field; it is the item folder, e.g. base "C:\cat" and
            // folder name "a1" give "C:\cat\a1".
            var path = GetPath(key);
            if (fileOperators.Directory.Exists(path))
            {
                // Recursive delete removes the item folder with all its contents; a missing folder
                // makes Delete a no-op, so repeated deletes are harmless.
                fileOperators.Directory.Delete(path, true);
            }
        }

        /// <summary>
        /// Returns an item based on its full folder name.
        /// </summary>
        /// <param name="folderPath">The full folder path corresponding to the folder in the <see cref="path"/>.</param>
        /// <returns>The item.</returns>
        protected abstract TItem CreateItem(string folderPath);

        /// <summary>
        /// Converts a key into a folder name relative to the <see cref="path"/> of this instance.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>The the folder name corresponding to the key.</returns>
        protected abstract string ConvertKeyToFolderName(TKey key);

        /// <summary>
        /// Gets the path corresponding to the folder matching the specified item key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>The full path.</returns>
        protected string GetPath(TKey key) => GetPath(ConvertKeyToFolderName(key));

        /// <summary>
        /// Gets a full path corresponding to the folder matching the specified folder name.
        /// </summary>
        /// <param name="folderName">The folder name.</param>
        /// <returns>The full path.</returns>
        protected string GetPath(string folderName) => fileOperators.Path.Combine(path, folderName);

        /// <summary>
        /// Converts a folder name into a corresponding key object.
        /// </summary>
        /// <param name="folderName">The name of one of the folders in the <see cref="path"/>.</param>
        /// <param name="key">The key constructed from the folder name.</param>
        /// <returns>A value indicating whether the conversion succeeded.</returns>
        protected abstract bool TryConvertFolderNameToKey(string folderName, out TKey key);

        /// <summary>
        /// A full name corresponding to the path containing the item folders for this instance of catalog.
        /// </summary>
        protected readonly string path;

        /// <summary>
        /// A provider of file system operations such as File.Delete, File.Exists, etc. Used
        /// mostly for unit testing purposes.
        /// </summary>
        protected readonly IFileOperators fileOperators;
    }
}
