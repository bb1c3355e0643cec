/*
 * Builds the event-log reader for a batch of changes. It is a TimeRangeEventFileManager over the
 * repository's base directory, spanning the batch's times, wrapped in an EventLogUserFilter for
 * the scope name unless userFilter is false.
 */
using System;
using System.Collections.Generic;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.EventAnalysis;
using Ellavan.ADA.Common.EventFileEngine;

internal sealed class EventLogManagerFactory
{
    #region Variables

    private readonly ScopeCommonSettings commACS;
    private readonly bool userFilter;
    private readonly Repository repository;

    #endregion

    #region Constructor

    internal EventLogManagerFactory(ScopeCommonSettings scopeCommon, Repository rep, bool userFilter = true)
    {
        commACS = scopeCommon;
        repository = rep;
        this.userFilter = userFilter;
    }	

    #endregion

    #region Methods

    #region Private

    internal IEventLogManager CreateLogManager(ICollection<ADChangeElem> events, TimeSpan matchInterval)
    {
        IEventLogManager eventRecordsManager = CreateTimeRangeManager(events, matchInterval);
        // An empty batch yields null, which is passed back without the user filter, so callers
        // must handle null.
        if (eventRecordsManager == null)
            return eventRecordsManager;
        if (!userFilter)
            return eventRecordsManager;
        return new EventLogUserFilter(commACS.Name, eventRecordsManager);
    }

    internal IEventLogManager CreateTimeRangeManager(ICollection<ADChangeElem> events, TimeSpan matchInterval)
    {
        if (events.Count == 0)
            return null;
        //find datetime range
        DateTime minEventDateTime = DateTime.MaxValue;
        DateTime maxEventDateTime = DateTime.MinValue;
        foreach (ADChangeElem evt in events)
        {
            DateTime eventTime = evt.when.ToUniversalTime();
            if (eventTime > maxEventDateTime)
                maxEventDateTime = eventTime;
            if (eventTime < minEventDateTime)
                minEventDateTime = eventTime;
        }

        // Only the start is widened, by matchInterval. For example, changes at 10:00:05 and
        // 10:02:00 with a 5 s interval give a range of 10:00:00 to 10:02:00.
        return new TimeRangeEventFileManager(commACS.Name, repository.BaseDirectory,
            minEventDateTime - matchInterval, maxEventDateTime);
    } 

    #endregion

    #endregion
}
