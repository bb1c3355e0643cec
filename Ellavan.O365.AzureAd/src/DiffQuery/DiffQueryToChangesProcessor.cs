/*
 * Turns one diff-query result into audit changes, one JSON node at a time. Initialize parses the
 * whole result into a node list, and each ParseNext call moves a cursor to the next node. The node
 * is offered to two converters, picked once in the constructor from the configured Graph API
 * version. The common-change converter produces property changes and the link converter produces
 * membership or association changes. Each converted item goes through its processor. Property
 * changes also get extended properties and origination handling, and every returned change is
 * stamped with the shared TimeWrittenStart.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Ellavan.Common.AzureApi.Common;
using Ellavan.Common.AzureApi.DiffQuery;
using Ellavan.Common.AzureApi.JSON;
using Ellavan.O365.AzureAd.DiffQuery.ChangesProcessors;
using Ellavan.O365.AzureAd.DiffQuery.TransitionalDataConversion.NodeConverters;
using Ellavan.O365.AzureAd.Snapshot;
using Ellavan.O365.AzureAdAuditDataModel;

namespace Ellavan.O365.AzureAd.DiffQuery
{
	internal class DiffQueryToChangesProcessor
	{
		private readonly ICommonChangesProcessor _commonChangesProcessor;
		private readonly LinkChangesProcessor _linkChangesProcessor;
		private readonly IExtendedDiffPropertyProcessor _extendedDiffPropertyProcessor;
		private readonly DateTime _timeWrittenStart;
		/// <summary>
		/// Decides which converter pair is used; it is read in the constructor, so it must be set
		/// before the converters are built.
		/// </summary>
		private readonly DiffQuerySettings _diffQuerySettings;
		private readonly RealTimeStorage _realTimeStorage;

		private readonly INodeToCommonChangeConverter _commonChangeConverter;

		private readonly INodeToLinkChangeConverter _linkChangeConverter;


		public DiffQueryToChangesProcessor(ICommonChangesProcessor commonChangesProcessor, LinkChangesProcessor linkChangesProcessor, IExtendedDiffPropertyProcessor extendedDiffPropertyProcessor, DateTime timeWrittenStart, DiffQuerySettings diffQuerySettings, RealTimeStorage realTimeStorage)
		{
			_commonChangesProcessor = commonChangesProcessor;
			_linkChangesProcessor = linkChangesProcessor;
			_extendedDiffPropertyProcessor = extendedDiffPropertyProcessor;
			_timeWrittenStart = timeWrittenStart;
			_diffQuerySettings = diffQuerySettings;
			_realTimeStorage = realTimeStorage;

			// These calls read _diffQuerySettings and _realTimeStorage, so they must stay after
			// the field assignments above.
			_commonChangeConverter = GetCommonConverter();
			_linkChangeConverter = GetLinkChangeConverter();
		}

		private INodeToLinkChangeConverter GetLinkChangeConverter()
		{
			if (GraphApiVersionHelper.IsAzureAdApi(_diffQuerySettings.GraphApiVersion))
				return new NodeToLinkChangeConverter();
			else
				return new MsGraphNodeToLinkChangeConverter();
		}

		private INodeToCommonChangeConverter GetCommonConverter()
		{
			if (GraphApiVersionHelper.IsAzureAdApi(_diffQuerySettings.GraphApiVersion))
				return new NodeToCommonChangeConverter();
			else
				return new MsGraphNodeToCommonChangeConverter(_diffQuerySettings, _realTimeStorage);
		}


		/// <summary>
		/// Nodes from the last successful Initialize, and the cursor into them. The cursor starts
		/// at -1 so the first ParseNext reads index 0.
		/// </summary>
		private List<JsonNode> _internalQueryResult;
		private int _internalIndex = -1;

		/// <summary>
		/// Returns false for null, empty or the literal "[ ]" text without parsing anything.
		/// Otherwise it returns true only when deserialization yields at least one node. It does
		/// not reset _internalIndex.
		/// </summary>
		public bool Initialize(string queryResult)
		{
			if (!string.IsNullOrEmpty(queryResult) && !queryResult.Equals(@"[ ]"))
			{
				_internalQueryResult = JsonDeserializer.Deserialize(queryResult).ToList();
				return _internalQueryResult != null && _internalQueryResult.Any();
			}

			return false;
		}

		public IEnumerable<AzureAdChange> ParseNext()
		{
			// A null return, rather than an empty list, signals that no nodes remain or Initialize
			// never parsed anything. Callers can loop until null; with 3 nodes, calls four and
			// later return null.
			if (_internalQueryResult == null || _internalIndex + 1 >= _internalQueryResult.Count)
				return null;

			_internalIndex++;

			var parsedNode = _internalQueryResult[_internalIndex];

			var list = new List<AzureAdChange>();
			var linkChanges = new List<AzureAdChange>();

			DiffQueryCommonChange commonChange;
			// A node may yield a common change, link changes, both or neither; a node matching
			// neither converter gives an empty list, not null.
			if (_commonChangeConverter.TryConvert(parsedNode, out commonChange))
			{
				var changes = _commonChangesProcessor.Process(commonChange);

				_extendedDiffPropertyProcessor.HandleExtendedProperties(parsedNode, changes);
				list.AddRange(changes);
			}

			var listForLinkChanges = new List<DiffQueryLinkChange>();

			if (_linkChangeConverter.TryConvert(parsedNode, listForLinkChanges))
			{
				foreach (var change in listForLinkChanges)
					linkChanges.Add(_linkChangesProcessor.Process(change));
			}
				

			// Origination is applied only to property changes, so link changes are appended after
			// this loop to keep them out of it.
			foreach (AzureAdChange change in list)
				OriginationProcessor.Process(change);

			list.AddRange(linkChanges);

			// Every change in the batch gets the processor's start time, overwriting any
			// TimeWrittenStart a processor may have set.
			foreach (var change in list)
				change.TimeWrittenInfo.TimeWrittenStart = _timeWrittenStart;
			return list;
		}
	}
}
