/*
 * Static entry points that read and write a site's daily data-collection task node and subscribe
 * to changes on it. Each save or load checks its arguments, then reaches the node through a
 * CollectorNodeStore built for the site and the daily collector name, goes down one more level to
 * the daily task child, and hands it to CollectorNodeStore's static Store/Load helpers.
 * BuildDailyTaskPath gives the same segment order as text for the subscription, and the two name
 * checks let callers recognise those nodes.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Common.Logging;
using Ellavan.AuditCore;
using Ellavan.Common;
using Ellavan.O365.Spa.Core;
using Ellavan.O365.Spa.Core.Configurations.Interfaces.Nodes;
using Ellavan.O365.Spa.Core.Configurations.Nodes;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes;
using Ellavan.Spa.Common.Core.Configurations.Nodes;

internal static class DailyTaskConfig
{
    public static readonly string SharePointOnlineCollectorDailyName = SharePointOnlineCollectorDaily.Name; //collector node name is used as status node name too.
    private static readonly string DailyTaskNodeName = DailyTaskNode.Name;
    private static readonly ILog Logger = LogManager.GetCurrentClassLogger(); 

    public static IConfigServerSubscription CreateConfigSubscription(
        IConfigSubscriptionsMgr sm, 
        string siteName, 
        SubscriptionCallback_t callback,                       
        EnumNodeModifyContent subscribeFlags)
    {
        if (sm == null)
            throw new ArgumentNullException(nameof(sm));
        if (siteName == null)
            throw new ArgumentNullException(nameof(siteName));

        // eSO_SubTreeSub is requested on this site's daily task path, the node that the save
        // methods below write.
        string siteStatusNodePath = BuildDailyTaskPath(siteName);

        Logger.Info("Subscribing to receive notifications about changes in " + siteStatusNodePath);

        return sm.CreateSubscription(
            EnumSubscribeOptions.eSO_SubTreeSub,
            subscribeFlags,
            siteStatusNodePath,
            callback);
    }

    public static string FormatSystemKey(string value)
    {
        // Example: value "abc" yields the signal logon prefix followed by "||abc|" and the
        // product's audit system id; the second field is always empty, and invariant culture keeps
        // the text culture-independent.
        const string logonMessageTemplate = SignalDailyProtocol.SignalLogonPrefix + "|{0}|{1}|{2}";
        var result = 
            String.Format(
                System.Globalization.CultureInfo.InvariantCulture,
                logonMessageTemplate,
                "",
                value,
                ProductInfo.Get().AuditSystemId
                );
        return result;
    }

    public static void SaveCollectorStatus(
       CollectorStatus status, 
       string siteId, 
       IConfigServer configSrv,
       bool createIfNotExists,
       bool defaultDailyTaskSchedulerDataStatus
        )
    {
        if (status == null)
            throw new ArgumentNullException(nameof(status));
        if (siteId == null)
            throw new ArgumentNullException(nameof(siteId));
        if (configSrv == null)
            throw new ArgumentNullException(nameof(configSrv));

        // The resolved daily task node, not the collector status node, is the parent given to
        // StoreCollectorStatus; the last argument becomes its createIfNotExists and so selects the
        // store mode.
        using (var collectorStatusHolder = GetCollectorStatusNode(siteId, configSrv, createIfNotExists))
        {
            CollectorNodeStore.StoreCollectorStatus(
                configSrv, 
                collectorStatusHolder, 
                status, 
                defaultDailyTaskSchedulerDataStatus);
        }
    }

    public static void SaveDailyTaskScheduler(
        DefaultDataCollectionTaskSchedulerData defValue, 
        string siteName, 
        IConfigServer configSrv,
        bool createIfNotExists
        )
    {
        if (defValue == null)
            throw new ArgumentNullException(nameof(defValue));
        if (siteName == null)
            throw new ArgumentNullException(nameof(siteName));
        if (configSrv == null)
            throw new ArgumentNullException(nameof(configSrv));

        using (var dailyTaskSchedulerNode = GetCollectorStatusNode(siteName, configSrv, createIfNotExists))
        {
            CollectorNodeStore.StoreDailyTaskSchedule(configSrv, dailyTaskSchedulerNode, defValue);
        }
    }

    public static DefaultDataCollectionTaskSchedulerData LoadDailyTaskScheduler(
        string siteName, 
        IConfigServer configSrv,
        bool createIfNotExists
        )
    {
        if (siteName == null)
            throw new ArgumentNullException(nameof(siteName));
        if (configSrv == null)
            throw new ArgumentNullException(nameof(configSrv));

        // With createIfNotExists false, a missing node yields null; with it true, the load always
        // runs.
        using (var dailyTaskSchedulerNode = GetCollectorStatusNode(siteName, configSrv, createIfNotExists))
        {
            if (createIfNotExists || dailyTaskSchedulerNode != null)
                return CollectorNodeStore.LoadDailyTaskSchedule(configSrv, dailyTaskSchedulerNode);
            return null;
        }
    }

    private static IACNode GetCollectorStatusNode(
        string siteId, 
        IConfigServer configSrv, 
        bool createIfNotExists)
    {
        // Both the store and the intermediate collector status node are disposed here; only the
        // daily task node returned by GetDailyTaskNode outlives the call.
        using (CollectorNodeStore csn = new CollectorNodeStore(configSrv, siteId, SharePointOnlineCollectorDailyName))
        {
            using (var collectorStatusNode = csn.RetrieveOrCreateTaskNode(createIfNotExists))
            {
                return GetDailyTaskNode(collectorStatusNode, createIfNotExists);
            }
        }
    }

    private static IACNode GetDailyTaskNode(IACNode collectorStatusNode, bool createIfNotExists)
    {
        if (collectorStatusNode == null)
            return null;

        // Without creation the child is only looked up; with creation allowed, GetChildByName is
        // asked to add it.
        if (!createIfNotExists)
            return collectorStatusNode.CheckChildByName(DailyTaskNodeName);

        return collectorStatusNode.GetChildByName(DailyTaskNodeName, createIfNotExists);
    }

    public static bool IsDailyTaskNodeName(string nodeName)
    {
        // String.Equals on two strings is ordinal and case-sensitive, so a null or differently
        // cased name returns false.
        return String.Equals(nodeName, DailyTaskNodeName);
    }

    public static bool IsCollectorNodeName(string nodeName)
    {
        // This compares against the collector node name.
        return String.Equals(nodeName, SharePointOnlineCollectorDailyName);
    }

    public static string BuildDailyTaskPath(string siteId)
    {
        // Example: site S gives the status root, data-collection status, collector, S, daily
        // collector and daily task names joined by backslashes, the same order as the chain that
        // CollectorNodeStore builds.
        string result =
        StatusesRoot.Name + @"\" +
        StatusesRoot.ManagedObjectsDataCollectionStatus.Name + @"\" +
        AuditedSystems.SpaOnlineCollectorNode.Name + @"\" +
        siteId + @"\" +
        SharePointOnlineCollectorDailyName + @"\" +
        DailyTaskNodeName;

        return result;
    }
}
