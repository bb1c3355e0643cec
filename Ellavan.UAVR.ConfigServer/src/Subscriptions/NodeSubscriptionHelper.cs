/*
 * Keeps the configuration-store subscriptions it creates, one per Subscribe call for a node path,
 * and removes them all through the shared manager in Unsubscribe. Errors in either method are
 * logged as warnings, not thrown.
 */
using System;
using System.Collections.Generic;
using UAVR.Common;

using Ellavan.AuditCore;

namespace Ellavan.UAVR.ConfigServer.Subscriptions
{
  /// <summary>
  /// A helper class to manage the subscriptions to Node configuration events.
  /// </summary>
  public class NodeSubscriptionHelper
  {
    private readonly ILogger m_logger;
    private readonly IList<IConfigServerSubscription> m_subscriptions;

    public NodeSubscriptionHelper(ILogger logger)
    {
      m_logger = logger;
      m_subscriptions = new List<IConfigServerSubscription>();
    }

    /// <summary>
    /// Subscribe to the specified events.
    /// </summary>
    public void Subscribe(string path, SubscriptionCallback_t callback)
    {
      // Locking the list serialises Subscribe and Unsubscribe, so nothing is added while the list
      // is walked and cleared.
      lock (m_subscriptions)
      {
        var configSubscriptionsMgr = ConfigSubscriptionsMgrFactory.GetInstance();

        try
        {
          // Covers the node's own and nested attributes plus added or removed children.
          var subscription = configSubscriptionsMgr.CreateSubscription(
            EnumSubscribeOptions.LOCAL_NODE_STORE | EnumSubscribeOptions.LOCAL_NODE_MODIFY,
            EnumNodeModifyContent.OWN_ATTRIBUTES | EnumNodeModifyContent.DEEP_ATTRIBUTES | EnumNodeModifyContent.CHILD_NODES_ADDED | EnumNodeModifyContent.CHILD_NODES_REMOVED,
            path,
            callback);

          // Added before Start, so Unsubscribe still removes it if Start throws.
          m_subscriptions.Add(subscription);

          subscription.Start();
        }
        catch (Exception ex)
        {
          m_logger.Warning($"Failed to create configuration subscription: {ex}");
        }
      }
    }

    /// <summary>
    /// Unsubscribe all events.
    /// </summary>
    public void Unsubscribe()
    {
      lock (m_subscriptions)
      {
        var configSubscriptionsMgr = ConfigSubscriptionsMgrFactory.GetInstance();

        foreach (var subscription in m_subscriptions)
        {
          try
          {
            // One failed removal is logged and the loop continues with the rest.
            configSubscriptionsMgr.RemoveSubscription(subscription);
          }
          catch (Exception ex)
          {
            m_logger.Warning($"Failed to remove configuration subscription: {ex}");
          }
        }

        // Cleared even after failed removals, so those are not retried.
        m_subscriptions.Clear();
      }
    }
  }
}
