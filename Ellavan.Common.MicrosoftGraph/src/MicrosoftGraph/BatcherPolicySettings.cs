/*
 * Holds retry and wait settings for batching, each property starting from a public default
 * constant. It is a plain mutable settings object with no validation and no shared state.
 */
using Ellavan.Common.AzureApi;
using Ellavan.Common.AzureApi.DiffQuery;
using Ellavan.Common.MicrosoftGraph.Models;
using Ellavan.Common.AzureApi.GraphApi.Models.MsGraphDataModel;

namespace Ellavan.Common.MicrosoftGraph
{
    public class BatcherPolicySettings
    {
        public BatcherPolicySettings()
        {
        }

        public const int DefaultErrorRetryCount = 3;

        public const int DefaultServiceUnavailableWaitTime = 60;

        public const int DefaultTooManyRequestsWaitTime = 60;

        public const int DefaultNextLinkWaitTime = 0;

        public const int DefaultMandatoryWaitTime = 0;

        /// <summary>
        /// Any int is accepted, negative values included, because nothing here checks the range.
        /// </summary>
        public int ErrorRetryCount
        {
            get;
            set;
        } = DefaultErrorRetryCount;

        public int ServiceUnavailableWaitTime
        {
            get;
            set;
        } = DefaultServiceUnavailableWaitTime;

        public int TooManyRequestsWaitTime
        {
            get;
            set;
        } = DefaultTooManyRequestsWaitTime;

        /// <summary>
        /// Has no initializer, so it starts at the int default of 0, which is the same value as
        /// DefaultNextLinkWaitTime.
        /// </summary>
        public int NextLinkWaitTime
        {
            get;
            set;
        }

        /// <summary>
        /// Also starts at the int default of 0, matching DefaultMandatoryWaitTime without referring
        /// to it.
        /// </summary>
        public int MandatoryWaitTime
        {
            get;
            set;
        }
    }
}
