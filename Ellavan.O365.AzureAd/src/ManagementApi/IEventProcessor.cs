using System;
using System.Collections.Generic;
using Ellavan.Common.AzureApi.ManagementApi;

namespace Ellavan.O365.AzureAd.ManagementApi
{
    /// <summary>
    /// Provides handling policy for the Management API events
    /// There is one per subscription
    /// </summary>
    public interface IEventProcessor
    {
        /// <summary>
        /// The time of the most recent event this processor has written.
        /// </summary>
        System.DateTime LastEventTimeWritten { get; }
        
        /// <summary>
        /// Supports initial response
        /// </summary>
        bool SupportInitialResponse { get; }

        /// <summary>
        /// Stores initialized information about initial response.
        /// Invokes when information is initialized
        /// </summary>
        Action<InitialSubcriptionResponse> InitialResponseHandler { get; }

        /// <summary>
        /// Called on each subscription response, including the initial one.
        /// </summary>
        Func<ICollection<SubscriptionContent>, SubscriptionContent> InitialContentSelector { get; }


        /// <summary>
        /// Called on each subscription response, including the initial one.
        /// </summary>
        Action<SubscriptionResponse> ResponseHandler { get; }

        /// <summary>
        /// Gets the subscription type to which the event processor relates
        /// </summary>
        SubscriptionType SubscriptionType { get; }

        /// <summary>
        /// Initializes the processor. Note that the server will immediately send the initial response
        /// after the subscription has been created so prepare the processor.
        /// </summary>
        void Initialize();

        /// <summary>
        /// Performs the required retention
        /// </summary>
        void DoRetention();
    }
}
