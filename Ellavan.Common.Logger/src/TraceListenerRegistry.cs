/*
 * Keeps the set of listeners and forwards source opening, level changes, closing and message
 * writes to each one in turn. One lock is held for the whole loop, so these calls are serialized
 * across threads. Listeners are tracked in a private list and are also registered with
 * System.Diagnostics.Trace.Listeners, but the forwarding loops use only the private list.
 */
using Ellavan.Common.Logger.ObjectModel;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using TraceLevel = Ellavan.Common.Logger.ObjectModel.TraceLevel;

internal sealed class TraceListenerRegistry
{
    #region Private Fields

    private readonly Object m_syncObject = new Object();
    private readonly List<TraceListenerBase> m_listeners = new List<TraceListenerBase>();

    #endregion

    #region .ctor

    /// <summary>
    /// Removes only the first DefaultTraceListener found in the global Trace.Listeners collection.
    /// </summary>
    public TraceListenerRegistry()
    {
        TraceListener listenerToRemove = null;
        foreach (TraceListener listener in System.Diagnostics.Trace.Listeners)
        {
            if (listener is DefaultTraceListener)
            {
                listenerToRemove = listener;

                break;
            }
        }

        System.Diagnostics.Trace.Listeners.Remove(listenerToRemove);
    }

    #endregion

    #region Public Methods

    public void AddListener(TraceListenerBase traceListener)
    {
        lock (m_syncObject)
        {
            m_listeners.Add(traceListener);
            System.Diagnostics.Trace.Listeners.Add(traceListener);
            // Set on every add, and it applies to all global Trace output, not only to this
            // listener.
            System.Diagnostics.Trace.AutoFlush = true;
        }
    }

    public void RemoveListener(TraceListenerBase traceListener)
    {
        lock (m_syncObject)
        {
            // Removes the listener from both the private list and the global collection.
            m_listeners.Remove(traceListener);
            System.Diagnostics.Trace.Listeners.Remove(traceListener);
        }
    }

    public void AddSource(TraceSourceId traceSourceId)
    {
        lock (m_syncObject)
        {
            foreach (TraceListenerBase listener in m_listeners)
            {
                listener.OpenSource(traceSourceId);
            }
        }
    }

    public void SetSourceLevel(TraceSourceId traceSourceId, TraceLevel traceLevel)
    {
        lock (m_syncObject)
        {
            foreach (TraceListenerBase listener in m_listeners)
            {
                listener.SetSourceLevel(traceSourceId, traceLevel);
            }
        }
    }

    public void RemoveSource(TraceSourceId traceSourceId)
    {
        lock (m_syncObject)
        {
            foreach (TraceListenerBase listener in m_listeners)
            {
                listener.CloseSource(traceSourceId);
            }
        }
    }

    public void Write(TraceLevel traceLevel, TraceSourceId traceSourceId, String message)
    {
        // Each listener's LogMessage runs while this lock is held, so any lock a listener takes is
        // acquired after the registry's lock.
        lock (m_syncObject)
        {
            foreach (TraceListenerBase listener in m_listeners)
            {
                listener.LogMessage(traceLevel, traceSourceId, message);
            }
        }
    }

    #endregion
}
