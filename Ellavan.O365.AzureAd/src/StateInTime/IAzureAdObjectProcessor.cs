/*
 * Internal contract that processes one AzureAdObject per call.
 */
using Ellavan.O365.AzureAd.Snapshot;

namespace Ellavan.O365.AzureAd.StateInTime
{
    internal interface IAzureAdObjectProcessor
    {
        void Process(AzureAdObject azureObject);
    }
}
