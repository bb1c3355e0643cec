/*
 * Keeps a list of host item configurations in a storage backend and edits it under a lock. Each
 * public operation takes the lock, loads the whole HostConfiguration from storage, and for changes
 * applies the edit and saves the whole object back before releasing the lock, so a
 * load-modify-save sequence is not interleaved with another caller sharing the same lock policy.
 * Items are matched by their Key through Equals, or by folder name without case.
 * HostItemConfiguration supplies value equality over key, folder, display name and version, which
 * TryUpdateItem uses to skip saves that would change nothing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using Ellavan.Spa.Common.Loader;
using Ellavan.Spa.Common.Saver;
using Ellavan.Spa.Common.Storage;

namespace Ellavan.Spa.Common.Core.Configurations
{
	public class HostConfigurationManager<TKey, TItemConfiguration> : IHostConfigurationManager<TKey, TItemConfiguration> 
		where TKey : class
		where TItemConfiguration :HostItemConfiguration<TKey>
	{
		private readonly ILockPolicy lockPolicy;

		private readonly IStorage<HostConfiguration<TItemConfiguration>> storage;

		public HostConfigurationManager(ILockPolicy lockPolicy, IStorage<HostConfiguration<TItemConfiguration>> storage)
		{
			this.storage = storage;
			this.lockPolicy = lockPolicy;
		}

		/// <summary>
		/// Only the load is done under the lock; the search runs on the loaded copy using an
		/// ordinal, case-insensitive folder name match, and gives null when nothing matches.
		/// </summary>
		public TItemConfiguration TryGetItemByFolder(string folderName)
		{
			HostConfiguration<TItemConfiguration> config = null;
			using (new AutoLock(lockPolicy))
			{
				config = this.Load();
			}
			return config.Items.FirstOrDefault((TItemConfiguration x) => string.Equals(x.FolderName, folderName, StringComparison.OrdinalIgnoreCase));
		}

		public bool TryAddItem(TKey key, TItemConfiguration item)
		{
			bool result;
			using (new AutoLock(lockPolicy))
			{
				HostConfiguration<TItemConfiguration> config = this.Load();
				// Whether the add is allowed depends on the key argument, not on item.Key.
				if (GetItems2(config.Items, key).Any())
				{
                    result = false;
					return result;
				}
				config.Items.Add(item);
				Save(config);
                result = true;
            }
			return result;
		}

		public bool TryUpdateItem(TKey key, TItemConfiguration item)
		{
			bool hasChanges;
			using (new AutoLock(lockPolicy))
			{
				HostConfiguration<TItemConfiguration> config = this.Load();
				TItemConfiguration itemExist = config.Items.FirstOrDefault((TItemConfiguration x) => x.Key.Equals(key));
				if (itemExist == null)
				{
					hasChanges = false;
					return hasChanges;
				}
				// Uses the overridden Equals, so an incoming item equal in key, folder, display
				// name and version leaves storage untouched and reports no change.
				if (object.Equals(itemExist, item))
				{
					hasChanges = false;
					return hasChanges;
				}
				// Removing and re-adding moves the updated item to the end of the list.
				config.Items.Remove(itemExist);
				config.Items.Add(item);
				Save(config);
				hasChanges = true;
			}
			return hasChanges;
		}

		public void UpdateItems(Func<TKey, TItemConfiguration, TItemConfiguration> updateValueFactory)
		{
			using (new AutoLock(lockPolicy))
			{
				HostConfiguration<TItemConfiguration> config = this.Load();

				// The projection reads from a ToList snapshot, so the new items are computed
				// before the collection they replace is reassigned; the result is saved even when
				// the factory returns the items unchanged.
				config.Items.Assign((from item in config.Items.ToList()
					select updateValueFactory(item.Key, item)));
				Save(config);
			}
		}

		public bool TryRemoveItem(TKey key)
		{
			using (new AutoLock(lockPolicy))
			{
				HostConfiguration<TItemConfiguration> config = this.Load();
				List<TItemConfiguration> deleteItems = GetItems2(config.Items, key).ToList();
				// Every item with a matching key is removed, and the configuration is saved even
				// when none matched; the result is true only when at least one was removed.
				deleteItems.ForEach(item => config.Items.Remove(item));
				Save(config);
				return deleteItems.Count > 0;
			}
		}

		public IEnumerable<TItemConfiguration> GetItems()
		{
			IEnumerable<TItemConfiguration> result;
			using (new AutoLock(lockPolicy))
			{
				// Returns the Items collection of the loaded configuration after the lock is
				// released.
				result = Load().Items;
			}
			return result;
		}

        /// <summary>
        /// Matching calls Equals on each stored item's Key with the requested key.
        /// </summary>
        private static IEnumerable<TItemConfiguration> GetItems2(IEnumerable<TItemConfiguration> items, TKey key)
        {
            return items.Where((TItemConfiguration x) => x.Key.Equals(key));
        }

		public TItemConfiguration TryGetItemByKey(TKey key)
		{
			TItemConfiguration result;
			using (new AutoLock(lockPolicy))
			{
				result = GetItems2(Load().Items, key).FirstOrDefault();
			}
			return result;
		}

		public void Create()
		{
			using (new AutoLock(lockPolicy))
			{
				// Overwrites whatever is stored with an empty configuration.
				Save(new HostConfiguration<TItemConfiguration>());
			}
		}

		private HostConfiguration<TItemConfiguration> Load()
		{
			return this.storage.Load();
		}

		private void Save(HostConfiguration<TItemConfiguration> config)
		{
			this.storage.Save(config);
		}

		private static readonly Encoding Encoding = new UTF8Encoding(false, true);
	}

	public class HostConfiguration<TItem>
	{
		/// <summary>
		/// Starts as an empty collection and the setter rejects null, so Items is never null.
		/// </summary>
		private Collection<TItem> items;

		public HostConfiguration()
		{
			items = new Collection<TItem>(new List<TItem>());
		}

		public Collection<TItem> Items
		{
			get
			{
				return this.items;
			}
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("value");
				}
				this.items = value;
			}
		}
	}

	public class HostItemConfiguration<TKey> where TKey:class
	{
		private TKey key;

		private string folderName;

		private string displayName;

		private int version;

		/// <summary>
		/// A key is required at construction; a null key throws ArgumentNullException.
		/// </summary>
		public HostItemConfiguration(TKey key)
		{
			if (key == null)
			{
				throw new ArgumentNullException("key");
			}
			Key = key;
		}

		public TKey Key
		{
			get
			{
				return this.key;
			}
			set
			{
				this.key = value;
			}
		}

		public string FolderName
		{
			get
			{
				return this.folderName;
			}
			set
			{
				this.folderName = value;
			}
		}

		public string DisplayName
		{
			get
			{
				return this.displayName;
			}
			set
			{
				this.displayName = value;
			}
		}

		public int Version
		{
			get
			{
				return this.version;
			}
			set
			{
				this.version = value;
			}
		}

		protected bool Equals(HostItemConfiguration<TKey> other)
		{
            if (EqualityComparer<TKey>.Default.Equals(Key, other.Key) && string.Equals(FolderName, other.FolderName) && string.Equals(DisplayName, other.DisplayName))
            {
                return Version == other.Version;
            }
            return false;
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}
			if (this == obj)
			{
				return true;
			}
			// Requires the exact same runtime type, so a derived configuration never equals a base
			// one with the same values.
			if (obj.GetType() != GetType())
			{
				return false;
			}
			return Equals((HostItemConfiguration<TKey>)obj);
		}

		public override int GetHashCode()
		{
			// Combines the hash of key, folder name, display name and version in order,
			// multiplying by 397 between steps; a null folder or display name contributes 0.
			return ((EqualityComparer<TKey>.Default.GetHashCode(Key) * 397 ^ ((FolderName != null) ? FolderName.GetHashCode() : 0)) * 397 ^ ((DisplayName != null) ? DisplayName.GetHashCode() : 0)) * 397 ^ Version;
		}
	}
}
