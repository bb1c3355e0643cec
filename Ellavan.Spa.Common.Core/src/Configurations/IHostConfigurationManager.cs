/*
 * Declares a keyed store of host configurations that can be looked up by key or by folder name,
 * with Try-style add, update and remove calls that report success as a bool.
 */
using System.Collections.Generic;

namespace Ellavan.Spa.Common.Core.Configurations
{
	public interface IHostConfigurationManager<in TKey, TConfiguration>
	{
		TConfiguration TryGetItemByFolder(string folderName);
        TConfiguration TryGetItemByKey(TKey key);
        bool TryRemoveItem(TKey key);
		IEnumerable<TConfiguration> GetItems();
        bool TryAddItem(TKey key, TConfiguration item);
        bool TryUpdateItem(TKey key, TConfiguration item);
    }
}
