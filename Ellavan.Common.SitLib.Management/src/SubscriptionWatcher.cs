/*
 * Watches one configuration path through a subscription from the shared subscriptions manager and
 * reports changed paths. Start creates the subscription for the stored path, hooks OnTriggered and
 * starts it. Each triggered batch is filtered so that only modifications whose mask carries either
 * relevant bit reach the OnPathChanged override and then the optional callback. Stop and Dispose
 * unhook the handler and remove the subscription from the manager.
 */
#define TRACE

internal class SubscriptionWatcher : global::System.IDisposable {
    private const global::Ellavan.AuditCore.EnumSubscribeOptions SubscribeOptions = (global::Ellavan.AuditCore.EnumSubscribeOptions)6;

    private const global::Ellavan.AuditCore.EnumNodeModifyContent WatchedContent = (global::Ellavan.AuditCore.EnumNodeModifyContent)31;

    private const global::Ellavan.AuditCore.EnumNodeModifyContent RelevantChangeA = (global::Ellavan.AuditCore.EnumNodeModifyContent)2;

    private const global::Ellavan.AuditCore.EnumNodeModifyContent RelevantChangeB = (global::Ellavan.AuditCore.EnumNodeModifyContent)4;

    private readonly string path;

    private global::Ellavan.AuditCore.IConfigServerSubscription subscription;

    private global::System.Action<string> callback;

    /// <summary>
    /// Only derived types can construct a watcher; the callback may be null, leaving OnPathChanged
    /// as the only way to receive changes.
    /// </summary>
    protected SubscriptionWatcher(string path, global::System.Action<string> callback = null) {
        this.path = path;
        this.callback = callback;
    }

    public void Start() {
        // A null native callback is passed, so notifications arrive only through the Triggered
        // event hooked below.
        subscription = CreateSubscription(global::Ellavan.AuditCore.ConfigSubscriptionsMgrFactory.GetInstance(), null);
        subscription.Triggered += OnTriggered;
        subscription.Start();
    }

    protected virtual void OnPathChanged(string path) {
    }

    private void OnTriggered(global::Ellavan.AuditCore.IConfigServerSubscription subscription, bool fullReload, global::System.Collections.Generic.IEnumerable<global::Ellavan.AuditCore.ISubscribeModification> modifications) {
        // An exception from the override or callback is traced rather than propagated, and it ends
        // processing of the rest of that batch.
        try {
            foreach (global::Ellavan.AuditCore.ISubscribeModification modification in modifications) {
                if (!IsRelevant(subscription, fullReload, modification)) {
                    continue;
                }

                // For each relevant modification, the override runs before the callback.
                OnPathChanged(modification.Path);
                callback?.Invoke(modification.Path);
            }
        } catch (global::System.Exception ex) {
            global::System.Diagnostics.Trace.TraceError(global::StringDecoder.GetString(-226410322), new object[] {
                ex
            });
        }
    }

    private bool IsRelevant(global::Ellavan.AuditCore.IConfigServerSubscription subscription, bool fullReload, global::Ellavan.AuditCore.ISubscribeModification sim) {
        // Full reloads are ignored entirely, whatever their modifications' masks contain.
        if (fullReload) {
            return false;
        }

        return IsRelevant(sim);
    }

    private static bool HasFlag(global::System.Enum mask, global::System.Enum bit) {
        // Both values are converted to UInt32 and ANDed; a mask of 6 with bit 2 gives 2, so true,
        // while a mask of 1 with bit 2 gives 0, so false.
        return (global::System.Convert.ToUInt32((object)mask) & global::System.Convert.ToUInt32((object)bit)) != 0u;
    }

    private bool IsRelevant(global::Ellavan.AuditCore.ISubscribeModification sim) {
        if (HasFlag(sim.ModifyMask, RelevantChangeA)) {
            return true;
        }

        return HasFlag(sim.ModifyMask, RelevantChangeB);
    }

    public void Stop() {
        if (subscription == null) {
            return;
        }

        global::Ellavan.AuditCore.IConfigSubscriptionsMgr manager = global::Ellavan.AuditCore.ConfigSubscriptionsMgrFactory.GetInstance();
        // The handler is detached before removal so no later trigger reaches OnTriggered.
        subscription.Triggered -= OnTriggered;
        manager.RemoveSubscription(subscription);
    }

    private global::Ellavan.AuditCore.IConfigServerSubscription CreateSubscription(global::Ellavan.AuditCore.IConfigSubscriptionsMgr subMgr, global::Ellavan.AuditCore.SubscriptionCallback_t callback) {
        return subMgr.CreateSubscription(SubscribeOptions, WatchedContent, path, callback);
    }

    public void Dispose() {
        Stop();
    }
}
