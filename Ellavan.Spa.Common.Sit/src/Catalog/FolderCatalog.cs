/*
 * Maps keys to subfolders of one root folder. Subclasses convert keys to folder names and back and
 * build an item from a folder path, while this class lists, locates and deletes the folders.
 */
using Ellavan.Spa.Utils;
using System.Collections.Generic;
using System.IO;

namespace Ellavan.Spa.Common.Sit.Catalog
{
	internal abstract class FolderCatalog< TKey, TItem > : ICatalog< TKey, TItem >
	{
		public FolderCatalog( string rootFolderPath ) {
			_rootFolderPath = Throw.IfNullOrEmptyElseReturn( rootFolderPath, nameof( rootFolderPath ) );
		}

		/// <summary>
		/// Rebuilt on every read, so each access rescans the disk and creates new items.
		/// </summary>
		public IDictionary< TKey, TItem > Items => GetItemsCore();

		public TItem Create( TKey key ) {
			return CreateCore( key );
		}

		public void Delete( TKey key ) {
			DeleteCore( key );
		}

		internal virtual void Delete() {
			if(Directory.Exists( _rootFolderPath ))
				Directory.Delete( _rootFolderPath, true );
		}

		protected abstract TItem CreateItem( string folderPath );
		protected abstract string ConvertKeyToFolderName( TKey key );
		protected abstract bool TryConvertFolderNameToKey( string folderName, out TKey key );
		protected virtual IDictionary< TKey, TItem > GetItemsCore() {
			return GetKeyToFolderPairs().ToReadOnlyDictionary( x => x.Key, x => CreateItem( x.Value ) );
		}
		/// <summary>
		/// Only builds the item for the key's path and does not create the folder: root "C:\r" with
		/// folder name "a" gives "C:\r\a".
		/// </summary>
		protected virtual TItem CreateCore( TKey key ) {
			return CreateItem( GetPath( key ) );
		}

		/// <summary>
		/// A missing folder is a no-op; an existing one is removed with all its contents.
		/// </summary>
		protected virtual void DeleteCore( TKey key ) {
			var path = GetPath( key );
			if(Directory.Exists( path ))
				Directory.Delete( path, true );
		}
		/// <summary>
		/// Lazy: the root is checked only when enumerated, a missing root yields nothing, and names
		/// that don't convert to a key are skipped.
		/// </summary>
		protected IEnumerable< KeyValuePair< TKey, string > > GetKeyToFolderPairs() {
			if(!Directory.Exists( _rootFolderPath ))
				yield break;

			var folderPaths = Directory.GetDirectories( _rootFolderPath );
			foreach(var folderPath in folderPaths)
			{
				if(TryConvertFolderNameToKey( Path.GetFileName( folderPath ), out TKey key ))
					yield return new KeyValuePair< TKey, string >( key, folderPath );
			}
		}

		protected string GetPath( TKey key ) {
			return GetPath( ConvertKeyToFolderName( key ) );
		}

		protected string GetPath( string folderName ) {
			return Path.Combine( _rootFolderPath, folderName );
		}

		private readonly string _rootFolderPath;
	}
}
