using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

using Ellavan.DDC.API;

/// <summary>
/// Gives each taxonomy the product's integer id from the predefined and custom taxonomy maps
/// (IGuidMapStore). A taxonomy is keyed there by a Guid made from its name, so the id stays the
/// same when the classification server numbers its taxonomies anew. Refresh gives every stored
/// taxonomy that no map holds the next free id, as a custom entry.
/// </summary>
internal sealed class TaxonomyIdMap : IRefreshable, IIdLookup
{
	private readonly object _sync = new object();
	private readonly IGuidMapStore _map;
	private readonly IIxdevoTaxonomyStore _taxonomyStore;
	private Dictionary<Guid, int> _ids;

	public TaxonomyIdMap(IGuidMapStore map, IIxdevoTaxonomyStore taxonomyStore)
	{
		_map = map;
		_taxonomyStore = taxonomyStore;
	}

	public void Refresh()
	{
		lock (_sync)
		{
			_map.Clear();
			var known = _map.GetIdMapSnapshot();
			int next = known.Count == 0 ? 1 : known.Values.Max() + 1;
			var added = new Dictionary<Guid, Tuple<string, int>>();
			foreach (var taxonomy in _taxonomyStore.GetTaxonomies())
			{
				var key = KeyOf(taxonomy.Name);
				if (!known.ContainsKey(key) && !added.ContainsKey(key))
					added.Add(key, Tuple.Create(taxonomy.Name, next++));
			}

			if (added.Count > 0)
			{
				_map.LoadEntries(added);
				_map.Clear();
			}
			_ids = _map.GetIdMapSnapshot();
		}
	}

	/// <summary>
	/// Before the first Refresh, or for a taxonomy the maps don't hold, this throws.
	/// </summary>
	public int GetTaxonomyIntegerId(int taxonomyId)
	{
		return GetIdForGuid(KeyOf(_taxonomyStore.GetTaxonomy(taxonomyId).Name));
	}

	public int GetIdForGuid(Guid id)
	{
		lock (_sync)
		{
			if (_ids == null)
				throw new InvalidOperationException("The taxonomy maps are not loaded yet.");
			return _ids[id];
		}
	}

	private static Guid KeyOf(string taxonomyName)
	{
		using (var md5 = MD5.Create())
			return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(taxonomyName ?? string.Empty)));
	}
}
