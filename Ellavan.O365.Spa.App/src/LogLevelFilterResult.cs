/*
 * Data collection task result that groups log event levels by host key in a dictionary that starts
 * empty.
 */
using System.Collections.Generic;

using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Core.Tasks;

public sealed class LogLevelFilterResult : DefaultDataCollectionTaskResult
{
	private readonly IDictionary<HostItemKey, HashSet<LogEventLevel>> _errorsDictionary;

	public LogLevelFilterResult(bool isTestData)
		: base(isTestData)
	{
		_errorsDictionary = new Dictionary<HostItemKey, HashSet<LogEventLevel>>();
	}

	/// <summary>
	/// Returns the live dictionary, not a copy, so callers fill it in place.
	/// </summary>
	public IDictionary<HostItemKey, HashSet<LogEventLevel>> GetLevelsByHost()
	{
		return _errorsDictionary;
	}
}
