/*
 * Walks MS Graph diff-query JSON nodes one at a time and reconciles them with the objects held in
 * RealTimeStorage. LoadChanges deserializes the JSON into a node list, and each
 * TryProcessNextChange call converts the next node through MsGraphNodeToCommonChangeConverter. For
 * an object already in storage it copies a fixed set of properties and updates storage only if any
 * were copied. For a new object it creates one only when OnPremisesWhenCreated carries a
 * "transform value of type" marker, and it fetches CreatedDate through AzureAdQueryHelper when the
 * node lacks it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Ellavan.Common.AzureApi;
using Ellavan.Common.AzureApi.DiffQuery;
using Ellavan.Common.AzureApi.JSON;
using Ellavan.O365.AzureAd.DiffQuery;
using Ellavan.O365.AzureAd.DiffQuery.TransitionalDataConversion.NodeConverters;
using Ellavan.O365.AzureAd.Snapshot;
using Ellavan.Common.Services;

internal sealed class AzureAdDiffChangeProcessor
{
	private List<JsonNode> _msGraphNodes;
	/// <summary>
	/// Index of the last consumed node; -1 means no node has been consumed yet.
	/// </summary>
	private int _resultsCount = -1;
	private readonly AzureAdQueryHelper _azureAdQueryHelper;
	private readonly RealTimeStorage _busStorage;
	private readonly INodeToCommonChangeConverter _nodeToCommonChangeConverter;

	public AzureAdDiffChangeProcessor(DiffQuerySettings diffQuerySettings, AzureAdQueryHelper azureAdQueryHelper, RealTimeStorage msGraphStorage)
	{
		_azureAdQueryHelper = azureAdQueryHelper;
		_busStorage = msGraphStorage;
		_nodeToCommonChangeConverter = new MsGraphNodeToCommonChangeConverter(diffQuerySettings, msGraphStorage);
	}

	public bool LoadChanges(string json)
	{
		// Null or empty input and an empty JSON object "{}" count as no changes and leave the node
		// list untouched.
		if (!string.IsNullOrEmpty(json) && !json.Equals("{}"))
		{
			_msGraphNodes = JsonDeserializer.Deserialize(json).ToList();
			return _msGraphNodes != null && ListExtensions.HasItems(_msGraphNodes);
		}
		return false;
	}

	public bool TryProcessNextChange(out IObjectPropertiesContext obj)
	{
		obj = null;
		// Stops when nothing is loaded or every node is consumed. With 3 nodes, calls at indexes
		// -1, 0 and 1 proceed, and the fourth call sees 2 + 1 >= 3 and returns false.
		if (_msGraphNodes == null || _resultsCount + 1 >= _msGraphNodes.Count)
		{
			return false;
		}

		_resultsCount++;

		DiffQueryCommonChange commonChange;
		var node = _msGraphNodes[_resultsCount];
		// True is returned for every consumed node, even when conversion fails; obj is set only in
		// the created-object branch below.
		if (_nodeToCommonChangeConverter.TryConvert(node, out commonChange))
		{
			if (_busStorage.Contains(commonChange.AffectedObject.Id))
			{
				var existingObj = _busStorage.GetObjectProperties(commonChange.AffectedObject.Id);
				// Only listed keys are copied, so storage is updated only when the change carries
				// at least one of them.
				var hasUpdates = AddCommonChangeProperties(existingObj, commonChange.Properties);

				if (hasUpdates)
				{
					Trace.TraceInformation($"Object with Id {commonChange.AffectedObject.Id} has been updated from GET snapshot response");
					_busStorage.Update(existingObj);
				}
				else
				{
					Trace.TraceInformation($"Object with Id {commonChange.AffectedObject.Id} has no updates from GET snapshot response");
				}
			}
			else
			{
				var onPremWhenCreateAttribute = commonChange.Properties.Where(pair => pair.Key.Equals("OnPremisesWhenCreated", StringComparison.OrdinalIgnoreCase))
					.Select(pair => pair.Value)
					.FirstOrDefault();

				// A new object is created only when this marker text appears in
				// OnPremisesWhenCreated; other unknown objects are skipped with a trace.
				if (onPremWhenCreateAttribute != null && onPremWhenCreateAttribute.IndexOf("transform value of type", StringComparison.OrdinalIgnoreCase) >= 0)
				{
					obj = _busStorage.Create(commonChange.AffectedObject.Id);
					AddCommonChangeProperties(obj, commonChange.Properties);
					string createdDate;
					if (!commonChange.Properties.TryGetValue("CreatedDate", out createdDate))
					{
						// Wasn't able to get CreatedDate from SnapshotResponce. Get missing property in other way.
						Trace.TraceInformation($"Objects with Id {commonChange.AffectedObject.Id} don't have Created date from GET snapshot response");
						// Falls back to querying the object's properties by id and type; a null
						// result leaves obj with only the properties taken from the change.
						var objProps = _azureAdQueryHelper.GetObjectProperties(commonChange.AffectedObject.Id, commonChange.AffectedObject.Type);
						AddCommonChangeProperties(obj, objProps?.Properties);
						objProps?.TryGetValue("CreatedDate", out createdDate);
					}

					Trace.TraceInformation($"Object with Id {commonChange.AffectedObject.Id} create date is '{createdDate}'");

					// Clear fake onPremWhenCreateAttribute for returned object
					obj.UpdatePropertyValue("OnPremisesWhenCreated", string.Empty);

					// Storage is updated after the marker value is cleared, so the stored object
					// holds an empty OnPremisesWhenCreated.
					_busStorage.Update(obj);

				}
				else
				{
					Trace.TraceInformation("Object has no 'fake addition' change - OnPremisesExtensionAttributes are added with OnPremisesWhenCreated was empty");
				}
			}
		}

		return true;
	}

	/// <summary>
	/// Copies only entries whose key is one of four listed names, matching CreatedDate
	/// case-sensitively and the rest case-insensitively. It reports whether any entry was copied,
	/// and null props yields false.
	/// </summary>
	private bool AddCommonChangeProperties(IObjectPropertiesContext obj, IDictionary<string, string> props)
	{
		var isUpdated = false;

		if (props != null)
		{
			foreach (KeyValuePair<string, string> nameValue in props)
			{
				if (nameValue.Key.Equals("CreatedDate")
					|| nameValue.Key.Equals("AffectedObjectsID", StringComparison.OrdinalIgnoreCase)
					|| nameValue.Key.Equals("OnPrem_When_Creted", StringComparison.OrdinalIgnoreCase)
					|| nameValue.Key.Equals("UnresolvedPropertyName", StringComparison.OrdinalIgnoreCase)
					)
				{
					Ellavan.Common.Services.TraceHelper.TraceVerbose($"{obj.ObjectId} {nameValue.Key}:{nameValue.Value}");
					obj.UpdatePropertyValue(nameValue.Key, nameValue.Value);
					isUpdated = true;
				}
			}
		}

		return isUpdated;
	}
}
