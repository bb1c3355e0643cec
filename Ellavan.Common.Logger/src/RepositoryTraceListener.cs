/*
 * Writes formatted log messages to a repository and filters each message by a per-source level
 * kept in a dictionary under a lock. Opening a source, changing its level or closing it is itself
 * logged to both the default source and the affected source. Every hundredth LogMessage call, and
 * each UpdateState call, compares the repository's current state with the backup trigger. When the
 * state exceeds the trigger, a new thread runs backup and retention, and an interlocked flag lets
 * only one such pass run at a time.
 */
using Ellavan.Common.Logger.ObjectModel;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using TraceLevel = Ellavan.Common.Logger.ObjectModel.TraceLevel;

internal sealed class RepositoryTraceListener<T0, T1> : TraceListenerBase
{
    private readonly IRepository<T0, T1> m_logdb;
    private readonly IComparer<T0> m_comparer;
    /// <summary>
    /// Maps each open source to its allowed level. A message passes only when its level does not
    /// compare greater than the stored one, and a source missing here receives nothing.
    /// </summary>
    private readonly Dictionary<TraceSourceId, TraceLevel> m_traceSources;
    private readonly Boolean m_isSetTraceSourceOnLevelChange;
    private readonly Object m_syncObject;

    /// <summary>
    /// While this equals default(T0) by the comparer, backups are disabled until UpdateState sets
    /// another value.
    /// </summary>
    private T0 m_backupTrigger;
    private T1 m_retentionTrigger;
    private volatile Int32 m_backupTriggerCounter;
    private volatile Int32 m_triggerSyncer;
    private TraceLevel m_currentTraceLevel;

    public RepositoryTraceListener(IRepository<T0, T1> repository, TraceLevel level, Boolean setTraceSourceOnLevelChange, IComparer<T0> comparer)
    {
        m_logdb = repository;
        m_comparer = comparer;
        m_syncObject = new Object();
        m_traceSources = new Dictionary<TraceSourceId, TraceLevel>();

        // Without this flag the default source starts absent, so messages to it are dropped until
        // it is opened.
        if (setTraceSourceOnLevelChange)
        {
            m_traceSources.Add(TraceSourceId.Default, level);
        }

        m_currentTraceLevel = level;
        m_isSetTraceSourceOnLevelChange = setTraceSourceOnLevelChange;
    }

    protected override void Dispose(Boolean disposing)
    {
        m_logdb.Dispose();
    }

    public void UpdateState(T0 backupTrigger, T1 retentionTrigger)
    {
        m_backupTrigger = backupTrigger;
        m_retentionTrigger = retentionTrigger;

        UpdateTrigger();
    }

    public override void SetDefaultLevel(TraceLevel level)
    {
        // Stored even when the default source is not updated, because OpenSource gives each newly
        // opened source this level.
        m_currentTraceLevel = level; //keep fallback level

        if (m_isSetTraceSourceOnLevelChange)
        {
            SetSourceLevel(TraceSourceId.Default, level);
        }
    }

    public override void OpenSource(TraceSourceId traceSourceId)
    {
        SetSourceLevel(traceSourceId, m_currentTraceLevel);
    }

    public override void SetSourceLevel(TraceSourceId traceSourceId, TraceLevel traceLevel)
    {
        lock (m_syncObject)
        {
            if (m_traceSources.ContainsKey(traceSourceId))
            {
                if (m_traceSources[traceSourceId] != traceLevel)
                {
                    m_traceSources[traceSourceId] = traceLevel;

                    // LogMessage re-enters the lock on the same thread, which Monitor allows. The
                    // new level is already stored, so the source's own notice passes only if that
                    // level admits Info.
                    LogMessage(TraceLevel.Info, TraceSourceId.Default, String.Format("Allowed level of messages for source '{0}' has been changed to '{1}'", traceSourceId, traceLevel));
                    LogMessage(TraceLevel.Info, traceSourceId, String.Format("Allowed level of messages for source '{0}' has been changed to '{1}'", traceSourceId, traceLevel));
                }
            }
            else
            {
                m_traceSources.Add(traceSourceId, traceLevel);

                LogMessage(TraceLevel.Info, TraceSourceId.Default, String.Format("Created new trace source with id '{0}' and level '{1}'", traceSourceId, traceLevel));
                LogMessage(TraceLevel.Info, traceSourceId, String.Format("Created new trace source with id '{0}' and level '{1}'", traceSourceId, traceLevel));
            }
        }
    }

    public override void CloseSource(TraceSourceId traceSourceId)
    {
        lock (m_syncObject)
        {
            if (m_traceSources.ContainsKey(traceSourceId))
            {
                // Logged before removal, so the source's own notice can still pass its filter.
                LogMessage(TraceLevel.Info, TraceSourceId.Default, String.Format("Removed trace source with id '{0}'", traceSourceId));
                LogMessage(TraceLevel.Info, traceSourceId, String.Format("Removed trace source with id '{0}'", traceSourceId));
                m_traceSources.Remove(traceSourceId);
            }
        }
    }

    public override void LogMessage(TraceLevel traceLevel, TraceSourceId traceSourceId, String message)
    {
        // Runs before the level filter, so dropped messages also count toward the trigger check.
        EnsureUpdated();

        lock (m_syncObject)
        {
            if (!m_traceSources.ContainsKey(traceSourceId)
                || m_traceSources[traceSourceId] < traceLevel)
            {
                return;
            }

        }
        // Formatting, writing and the debugger echo happen outside the lock.
        String formattedMessage = GetMessageFormatter().Format(traceLevel, traceSourceId, message);
        InnerWrite(traceSourceId, formattedMessage);
        if (Debugger.IsAttached)
        {
            Debugger.Log((Int32)traceLevel, String.Empty, formattedMessage);
        }
    }

    public override TraceLevel GetTraceLevel(TraceSourceId traceSourceId)
    {
        lock (m_syncObject)
        {
            if (m_traceSources.ContainsKey(traceSourceId))
            {
                return m_traceSources[traceSourceId];
            }
        }

        return TraceLevel.Off;
    }

    #region Private Methods

    private void InnerWrite(TraceSourceId traceSourceId, String message)
    {
        m_logdb.Write(traceSourceId, message);
    }

    private void EnsureUpdated()
    {
        // Calls 1 to 99 only increment the counter; the 100th resets it to 0 and checks the
        // trigger.
        if (Interlocked.Increment(ref m_backupTriggerCounter) == 100)
        {
            Interlocked.Exchange(ref m_backupTriggerCounter, 0);
            UpdateTrigger();
        }
    }

    private void UpdateTrigger()
    {
        // A backup starts only when the trigger is set and the repository's current state compares
        // greater than it.
        if (m_comparer.Compare(m_backupTrigger, default(T0)) != 0)
        {
            if (m_comparer.Compare(m_logdb.CurrentState, m_backupTrigger) > 0)
            {
                CreateBackup();
            }
        }
    }

    private void CreateBackup()
    {
        // Runs on a separate thread, so the logging caller does not wait for the backup.
        Thread backupThread = new Thread(new ThreadStart(BackupProcedure));
        backupThread.Start();
    }

    private void BackupProcedure()
    {
        // Only the thread that switches the flag from 0 to 1 does the pass; threads started while
        // a pass is running return at once. Retention runs after the backup, using the trigger set
        // by UpdateState.
        if (Interlocked.CompareExchange(ref m_triggerSyncer, 1, 0) == 0)
        {
            try
            {
                m_logdb.Backup();
                m_logdb.Retention(m_retentionTrigger);
            }
            catch (Exception)
            {
                // A failed pass is skipped; the next trigger tries again.
            }
            finally
            {
                m_triggerSyncer = 0;
            }
        }
    }

    #endregion
}
