/*
 * Turns Exchange audit-log events into ADChangeElem entries appended to a list owned by the
 * caller. The constructor picks both the cmdlet processor and the filter once from the task's
 * domain name; ProcessEvent skips events the filter rejects and drops events the processor
 * converts to null.
 */
using System;
using System.Collections.Generic;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.AAL;
using Ellavan.ADA.Common.EventAnalysis;
using Ellavan.ADA.Common.Exchange2010;
using Ellavan.Common.Services;

internal sealed class ExchangeCmdletEventHandler : IAuditLoggingEntryHandler
{
    private IList<ADChangeElem> _changes;
    private ICmdletProcessorFactory _cmdletProviderFactory;
    private ICmdletProcessor _cmdletProcessorProvider;
    private ICmdletFilter _exchangeFilter;

    public ExchangeCmdletEventHandler(CTaskInfo taskInfo, IList<ADChangeElem> changes)
    {
        _changes = changes;
        _cmdletProviderFactory = new ExchangeCmdletProcessorFactory();
        _cmdletProcessorProvider = _cmdletProviderFactory.GetCmdletProcessor(taskInfo.DomainName);
        _exchangeFilter = new ExchangeFullColectFilter(taskInfo.DomainName);

    }

    public void ProcessEvent(Ellavan.ADA.Common.Exchange2010.AALResult._Event evt)
    {
        TraceHelper.TraceVerbose(@"Process AAL event. Cmdlet, ObjectModified, RunDateUTC = '{0}', '{1}', '{2}'",
            evt.Cmdlet, evt.ObjectModified, evt.RunDateUTC);
        if (!_exchangeFilter.Predicate(evt))
        {
            TraceHelper.TraceVerbose(@"Event will be skipped by filter!");
            return;
        }

        // Entries are appended in the order the events arrive.
        var change = _cmdletProcessorProvider.CmdletToADChangeElem(evt);
        if (change != null)
        {
            _changes.Add(change);
        }
    }
}
