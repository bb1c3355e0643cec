using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using Ellavan.Common.AzureApi.JSON;
using Ellavan.Common.AzureApi.ManagementApi;
using Ellavan.O365.AzureAd.ManagementApi;
using Ellavan.O365.AzureAdAuditDataModel;

namespace Ellavan.O365.AzureAd.ManagementApi
{
    /// <summary>
    /// Provides method for converting <see cref="SubscriptionContent"/> to <see cref="AzureAdEvent"/> _
    /// By using recommended implementation: 
	/// 1. ...EventConverter : IAuditLogEventConverter From concrete event type.
	/// 2. BaseAuditLogEventConverter : IAuditLogEventConverter<T> to get events collection. { <see cref="BaseAuditLogEventConverter{TEvent}.Convert(SubscriptionContent)"/> } 
    /// 3. In your <see cref="IEventProcessor.InitialContentSelector"/> convert the initial content. See, for Example, <see cref="CommonInitialContentSelector.CreateDefaultSlector"/>.
	/// 4. Create the resulting collector : MaapiCollector<TEvent, TData>() : EventsDataCollector<TEvent, T> 
	/// 5. Add filter in the resulting collector : 
	///		_filters = new List<IAuditLogEventFilter<TEvent>>()
	///		 {
	///			 new TimeFilter<TEvent>(from, to),
	///			 new EventFilter<TEvent>(e => IsObjectSupported(e.ObjectId)),
	///		 };
    /// </summary>
    public interface IAuditLogEventConverter<T> where T : AuditLogEvent
    {
        /// <summary>
        /// Converts a whole subscription content into a collection of typed events.
        /// </summary>
        Collection<T> Convert(SubscriptionContent content);
    }
}
