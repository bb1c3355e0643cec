using System;
using System.Collections.Generic;
using System.Linq;

using Ellavan.AuditCore;
using Ellavan.DataClassification;
using Ellavan.DDC.API;

/// <summary>
/// Keeps the taxonomies last read from the classification server in the config store
/// (ConfigStorePaths.IxdevoTaxonomiesNode: one child per taxonomy id, its name in
/// TaxonomyNameAttribute) and in memory. Dispose drops the memory copy, so the next read loads the
/// store again; a missing node reads as no taxonomies.
/// </summary>
internal sealed class TaxonomyStore : IIxdevoTaxonomyStore
{
	private readonly object _sync = new object();
	private Dictionary<int, IxdevoTaxonomy> _taxonomies;

	private IConfigServer ConfigServer => ConfigServerFactory.GetInstance();

	public void SetTaxonomies(IEnumerable<IxdevoTaxonomy> taxonomies)
	{
		var node = ACNodeFactory.CreateNode("Taxonomies");
		node.SetPath(ConfigStorePaths.IxdevoTaxonomiesNode);
		var loaded = new Dictionary<int, IxdevoTaxonomy>();
		foreach (var taxonomy in taxonomies)
		{
			node.AddChild(taxonomy.Id.ToString()).SetAttribute(ConfigStorePaths.TaxonomyNameAttribute, taxonomy.Name);
			loaded[taxonomy.Id] = new IxdevoTaxonomy { Id = taxonomy.Id, Name = taxonomy.Name };
		}

		lock (_sync)
		{
			ConfigServer.Store(node, EnumStoreMode.CreatePath | EnumStoreMode.Replace);
			_taxonomies = loaded;
		}
	}

	public IEnumerable<IxdevoTaxonomy> GetTaxonomies()
	{
		return Load().Values.ToList();
	}

	/// <summary>
	/// An id the store doesn't hold throws KeyNotFoundException.
	/// </summary>
	public IxdevoTaxonomy GetTaxonomy(int id)
	{
		return Load()[id];
	}

	public void Dispose()
	{
		lock (_sync)
			_taxonomies = null;
	}

	private Dictionary<int, IxdevoTaxonomy> Load()
	{
		lock (_sync)
		{
			if (_taxonomies == null)
			{
				var loaded = new Dictionary<int, IxdevoTaxonomy>();
				using (var node = ConfigServer.RetrieveByPathIfExists(ConfigStorePaths.IxdevoTaxonomiesNode))
				{
					foreach (var child in node?.Children ?? new IACNode[0])
					{
						int id = int.Parse(child.GetName());
						loaded[id] = new IxdevoTaxonomy { Id = id, Name = child.GetAttributeString(ConfigStorePaths.TaxonomyNameAttribute, string.Empty) };
					}
				}
				_taxonomies = loaded;
			}
			return _taxonomies;
		}
	}
}
