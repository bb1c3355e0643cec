/*
 * Keeps two Guid-to-int maps read from the config server, one from the predefined taxonomies node
 * and one from the custom node. Clear rebuilds both from storage and must run before any getter,
 * since both maps start null. LoadEntries adds children to the stored custom node and stores it in
 * replace mode, but it leaves the in-memory maps as they are, so a later Clear is needed to read
 * those entries back.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Ellavan.AuditCore;
using Ellavan.DataClassification;


// service for storing continuation tokens in the config storage
internal sealed class TaxonomyCache : IGuidMapStore
{
	private Dictionary<Guid, int> _predefinedTaxonomiesDict;
	private Dictionary<Guid, int> _customTaxonomiesDict;


	private IConfigServer ConfigServer => ConfigServerFactory.GetInstance();

	public Dictionary<Guid, int> GetIdMap()
	{
		return _predefinedTaxonomiesDict;
	}

	// Both maps in one copy; a predefined entry wins over a custom one with the same Guid.
	public Dictionary<Guid, int> GetIdMapSnapshot()
	{
		var snapshot = new Dictionary<Guid, int>(_customTaxonomiesDict);
		foreach (var pair in _predefinedTaxonomiesDict)
			snapshot[pair.Key] = pair.Value;
		return snapshot;
	}

	private void SetIdMap(Dictionary<Guid, int> value)
	{
		_predefinedTaxonomiesDict = value;
	}

	public Dictionary<Guid, int> GetCustomIdMap()
	{
		return _customTaxonomiesDict;
	}

	private void SetCustomIdMap(Dictionary<Guid, int> value)
	{
		_customTaxonomiesDict = value;
	}

	public void Clear()
	{
		SetIdMap(ConvertTaxonomyNodeToDictionary(GetPredefinedContinuationTokensNode()));
		SetCustomIdMap(ConvertTaxonomyNodeToDictionary(GetCustomContinuationTokensNode()));
	}


	public void LoadEntries(Dictionary<Guid, Tuple<string, int>> dict)
	{
		var rootNode = GetCustomContinuationTokensNode();

		// Each entry becomes a child named by its Guid, with the int in CalcFound and the string
		// in QCriteriaString.
		foreach (var pair in dict)
			rootNode.AddChild(GenerateIACNode(pair.Key, pair.Value.Item1, pair.Value.Item2));

		this.ConfigServer.Store(rootNode, EnumStoreMode.Replace);
	}


	/// <summary>
	/// Each child's name must parse as a Guid, or new Guid throws. Two children with the same Guid
	/// make ToDictionary throw.
	/// </summary>
	private Dictionary<Guid, int> ConvertTaxonomyNodeToDictionary(IACNode node)
		=> node
			.ChildrenDict
			.Values
			.Select(GetDictionaryItem)
			.ToDictionary(x => x.Item1, y => y.Item2);
		


	// returns the node with predefined taxonomies
	private IACNode GetPredefinedContinuationTokensNode()
	{
		return this.ConfigServer.RetrieveByPath(ConfigStorePaths.PredefinedTaxonomiesNode);
	}

	// returns the node with custom taxonomies
	private IACNode GetCustomContinuationTokensNode()
	{
		return this.ConfigServer.RetrieveByPath(ConfigStorePaths.CustomTaxonomiesNode);
	}


	private static Tuple<Guid, int> GetDictionaryItem(IACNode node)
	{
		return new Tuple<Guid, int>(new Guid(node.GetName()), node.GetAttributeInt32(@"CalcFound"));
	}

	private static IACNode GenerateIACNode(Guid key, string quickCriteriaString, int calcFound)
	{
		var node = ACNodeFactory.CreateNode(key.ToString());
		node.SetAttribute(@"CalcFound", calcFound);
		node.SetAttribute(@"QCriteriaString", quickCriteriaString);
		return node;
	}
}
