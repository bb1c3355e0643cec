using Ellavan.Common.AzureApi.JSON;
using System;
using System.Collections.Generic;

namespace Ellavan.O365.AzureAd.MsGraph
{
    /// <summary>
    /// Provides handling policy for the MsGraph responses
    /// </summary>
    public interface VelleNoGraphEventProcessor
    {
        /// <summary>
        /// Last event time written
        /// </summary>
        DateTime LastEventTimeWritten { get; }

        /// <summary>
        /// Supports initial response
        /// </summary>
        bool SupportInitialResponse { get; }

        /// <summary>
        /// Initializes the processor. Note that the server will immediately send the initial response
        /// after the subscription has been created so prepare the processor.
        /// </summary>
        void Initialize();
        /// <summary>
        /// Called on each  response
        /// </summary>
        void ProcessResponse(ICollection<JsonVal> response);
        /// <summary>
        /// Called on initial response
        /// </summary>
        void ProcessInitialResponse(ICollection<JsonVal> response, DateTime to);
    }
}
