/*
 * Disposable handler that maps one AzureAdChange to a sequence of AzureAdChange results.
 */
using Ellavan.O365.AzureAdAuditDataModel;
using System;
using System.Collections.Generic;

namespace Ellavan.O365.AzureAd.Workflow
{
    internal interface IMaapiAuditLogEventHandler : IDisposable
    {
        IEnumerable<AzureAdChange> MatchToEvents(AzureAdChange events);
    }
}
