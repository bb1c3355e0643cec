/*
 * Wraps one config-server subscription on a single path: Start creates it through the shared
 * manager, hooks OnChanged to its Triggered event and starts it, and Stop or Dispose unhooks and
 * removes it. Each notification batch is filtered, and every modification whose mask carries the
 * Attributes or Children bit is passed by path to the derived class's OnPathChanged. Failures in
 * Start and in change handling are logged through the command log rather than thrown.
 */
using System;
using System.Collections.Generic;
using Ellavan.AuditCore;
using Ellavan.Common.Sit;
using Ellavan.Common.Sit.UI.StateInTimeCommand.Handler;

abstract class SubscriptionHandlerBase : IDisposable
{
    /// <summary>
    /// These masks are passed unchanged to CreateSubscription on every Start.
    /// </summary>
    private const EnumSubscribeOptions SubscribeOptions = (EnumSubscribeOptions)7;
    private const EnumNodeModifyContent SubscribedContent = (EnumNodeModifyContent)31;

    private readonly string _subscriptionPath;
    private IConfigServerSubscription _subscription;
    private readonly ICommandHandlerLog _log;

    protected abstract void OnPathChanged(string path);

    protected SubscriptionHandlerBase(string subscriptionPath, ICommandHandlerLog log)
    {
        _subscriptionPath = Throw.IfNullOrEmptyElseReturn(subscriptionPath, "subscriptionPath");
        _log = Throw.IfNullElseReturn(log, "log");
    }

    protected ICommandHandlerLog GetCommandLog()
    {
        return _log;
    }

    public void Start()
    {
        try
        {
            // No callback is given; changes arrive only through the Triggered event, which is
            // hooked before the subscription is started.
            _subscription = CreateSubscription(ConfigSubscriptionsMgrFactory.GetInstance(), null);

            _subscription.Triggered += OnChanged;
            _subscription.Start();
        }
        catch (Exception ex)
        {
            GetCommandLog().CommandHandlingFailed(ex);
        }
    }

    private void OnChanged(IConfigServerSubscription subscription, bool isTimeOut, IEnumerable<ISubscribeModification> modifications)
    {
        try
        {
            // An exception from OnPathChanged ends the loop, so the rest of the batch is dropped
            // once the failure is logged.
            foreach (var modification in modifications)
            {
                ISubscribeModification curModification = modification;

                if(!IsValidModification(subscription, isTimeOut, curModification))
                {
                    continue;
                }

                OnPathChanged(curModification.Path);
            }
        }
        catch (Exception ex)
        {
            GetCommandLog().CommandHandlingFailed(ex);
        }
    }

    private bool IsValidModification(IConfigServerSubscription subscription, bool isTimeOut, ISubscribeModification curModification)
    {
        // A timed-out trigger carries no change, so every modification in that batch is skipped.
        if (isTimeOut)
        {
            return false;
        }

        return IsValidModification(curModification);
    }

    private static bool HasFlag(Enum originalValue, Enum flagValue)
    {
        // True when the two values share any bit: a mask of 3 tested against a flag of 2 gives 2,
        // which is non-zero.
        return (Convert.ToUInt32(originalValue) & Convert.ToUInt32(flagValue)) != 0U;
    }

    private bool IsValidModification(ISubscribeModification curModification)
    {
        if (HasFlag(curModification.ModifyMask, EnumNodeModifyContent.Attributes))
        {
            return true;
        }

        return HasFlag(curModification.ModifyMask, EnumNodeModifyContent.Children);
    }

    public void Stop()
    {
        // Nothing to undo if Start never assigned a subscription, for instance when creating it
        // threw.
        if (_subscription == null)
        {
            return;
        }

        var subscriptionMgr = ConfigSubscriptionsMgrFactory.GetInstance();

        _subscription.Triggered -= OnChanged;

        subscriptionMgr.RemoveSubscription(_subscription);
    }

    public void Dispose()
    {
        Stop();
    }

    private IConfigServerSubscription CreateSubscription(IConfigSubscriptionsMgr subscriptionMgr, SubscriptionCallback_t callback)
    {
        return subscriptionMgr.CreateSubscription(SubscribeOptions,
            SubscribedContent, _subscriptionPath, callback);
    }
}
