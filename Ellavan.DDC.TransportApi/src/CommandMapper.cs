/*
 * Converts a messaging Command's named parameters into typed request objects for id-only, paged,
 * container-stats and sources-children queries. Names are matched case-insensitively. Required
 * parameters are read through GetCommandParameterValue, which throws ArgumentException when a
 * parameter is absent or null. Optional ones are checked with CommandContainsParameter first.
 * Continuation tokens arrive as hex strings and are deserialized into ContinuationTokenData.
 */
using System;
using System.Linq;
using Ellavan.Common.Messaging;
using Ellavan.DDC.TransportApi;

internal sealed class CommandMapper {
	/// <summary>
	/// "Id" is required and must be Guid text, or the Guid constructor throws.
	/// </summary>
	public TrackingHolder MapIdOnlyRequest(Command cmd) {
		TrackingHolder mapped = new TrackingHolder();
		mapped.SetTrackingId(new Guid(GetCommandParameterValue(cmd, "Id")));
		return mapped;
	}

	public IdOnlyQueryData MapIdOnlyQuery(Command cmd) {
		IdOnlyQueryData mapped = new IdOnlyQueryData();
		mapped.SetId(new Guid(GetCommandParameterValue(cmd, "Id")));
		return mapped;
	}

	/// <summary>
	/// Example: PageCount "50" and no Cursor or sourceId give a page limit of 50, an empty cursor
	/// and a null start index; "Id" is still required.
	/// </summary>
	public ContinuationState MapPagedQuery(Command cmd) {
		var pageCountParameter = CommandContainsParameter(cmd, "PageCount") ? GetCommandParameterValue(cmd, "PageCount") : string.Empty;
		var cursorParameter = CommandContainsParameter(cmd, "Cursor") ? GetCommandParameterValue(cmd, "Cursor") : string.Empty;
		int? startIndex = CommandContainsParameter(cmd, "sourceId") ? int.Parse(GetCommandParameterValue(cmd, "sourceId")) : (int?) null;
		ContinuationState state = new ContinuationState();
		state.SetId(new Guid(GetCommandParameterValue(cmd, "Id")));
		state.SetStartIndex(startIndex);
		// An absent PageCount becomes an empty string here and maps to null instead of being
		// parsed.
		state.SetPageLimit(string.IsNullOrEmpty(pageCountParameter) ? (int?) null : int.Parse(pageCountParameter));
		state.SetCursor(cursorParameter);
		state.SetTokenData(GetContinuationToken(cmd));
		return state;
	}

	/// <summary>
	/// "PageId" is required and must parse as an integer.
	/// </summary>
	public ReadContainerStatsCommandData MapContainerStatsQuery(Command cmd) {
		ReadContainerStatsCommandData mapped = new ReadContainerStatsCommandData();
		mapped.PageId = int.Parse(GetCommandParameterValue(cmd, "PageId"));
		return mapped;
	}

	public ReadSourcesChildrenCommandData MapSourcesChildrenQuery(Command cmd) {
		var pageCountParameter = CommandContainsParameter(cmd, "PageCount") ? GetCommandParameterValue(cmd, "PageCount") : string.Empty;
		ReadSourcesChildrenCommandData data = new ReadSourcesChildrenCommandData {
			PageId = int.Parse(GetCommandParameterValue(cmd, "PageId")),
			PageCount = string.IsNullOrEmpty(pageCountParameter) ? (int?) null : int.Parse(pageCountParameter),
			ContinuationToken = GetContinuationToken(cmd)
		};
		return data;
	}

	/// <summary>
	/// Never returns null; with no token parameter a default ContinuationTokenData is returned.
	/// </summary>
	private ContinuationTokenData GetContinuationToken(Command cmd) {
		var continuationToken = new ContinuationTokenData();
		if (CommandContainsParameter(cmd, "continuationToken")) {
			continuationToken =
				SerializeHelper.Deserialize<ContinuationTokenData>(
					StringUtils.HexStringToByteArray(GetCommandParameterValue(cmd, "continuationToken")));
		}
		return continuationToken;
	}

	/// <summary>
	/// A parameter that is present but has a null value passes this check, but
	/// GetCommandParameterValue then throws for it.
	/// </summary>
	private bool CommandContainsParameter(Command cmd, string paramName) {
		return cmd.Parameters.Any(p => ParameterMatch(p, paramName));
	}

	private string GetCommandParameterValue(Command cmd, string paramName) {
		// When several parameters match ignoring case, only the first one's value is used.
		object paramValue = cmd.Parameters.FirstOrDefault(p => ParameterMatch(p, paramName))?.Value;
		if (paramValue == null) {
			throw new ArgumentException($"Missing parameter for '{cmd.Name}' command: '{paramName}'");
		}
		return paramValue.ToString();
	}

	private static bool ParameterMatch(CommandParameter parameter, string key) {
		// Ordinal ignore-case, so "pagecount" matches "PageCount".
		return parameter.Name.ToString().Equals(key, StringComparison.OrdinalIgnoreCase);
	}
}
