/*
 * Keeps only the Exchange audit events whose origin, as computed by ExchangeEventOriginDeterminer,
 * is in a configured set. The constructor copies the given collection into its own list, so later
 * changes to the caller's collection do not affect filtering.
 */
namespace Ellavan.O365.AzureAd.ManagementApi
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Linq;

	using Ellavan.O365.AzureAd.ManagementApi.Converter;
	public class MaapiExchangeFilter : IAuditLogEventFilter<MaapiExchangeEvent>
	{
		private readonly ICollection<ExchangeEventOrigin> filteredOrigins;
		private readonly ExchangeEventOriginDeterminer originDeterminer;
		public MaapiExchangeFilter(Collection<ExchangeEventOrigin> filteredTypes)
		{
			filteredOrigins = new List<ExchangeEventOrigin>(filteredTypes);
			originDeterminer = new ExchangeEventOriginDeterminer();
		}
		public void Dispose()
		{
		}
		public IEnumerable<MaapiExchangeEvent> Filter(IEnumerable<MaapiExchangeEvent> items)
		{
			// Where is deferred, so the origin check for each item runs only when the result is
			// enumerated, and again on each new enumeration.
			return items.Where(new Func<MaapiExchangeEvent, bool>(Filter));
		}
		public bool Filter(MaapiExchangeEvent item)
		{
			ExchangeEventOrigin origin = originDeterminer.DetermineExchangeEventTypeOrigin(item);
			return filteredOrigins.Contains(origin);
		}
	}
}
