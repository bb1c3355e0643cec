/*
 * Overwrites a Subject's Initiator, ModificationTime and OriginatingServer with the event's actor
 * identity, generation time and workload name.
 */
using Ellavan.O365.AzureAdAuditDataModel;
using Ellavan.O365.AzureAd.ManagementApi;


namespace Ellavan.O365.AzureAd.EventChangeMatching
{
    internal class SubjectUpdater
    {
        public static void Update(Subject subject, MaapiAzureAdEvent eventData)
        {
            subject.Initiator = eventData.Actor.AccountIdentity;
            subject.ModificationTime = eventData.TimeGenerated;
            subject.OriginatingServer = eventData.Workload.ToString();
        }
    }
}
