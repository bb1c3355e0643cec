// Part of SCMLib, missing from the tree and written from its caller (166 DcsShim).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using Ellavan.AuditCore;
using SCMLib.ConfServer.DataCollection;

namespace SCMLib.ConfServer.DataCollection
{
    public enum DataCollectionStatus
    {
        Unknown,
        Success,
        Warning,
        Error
    }
}

namespace SCMLib.Impl
{
    /// <summary>The status node a collection reports under.</summary>
    public enum StatusNodeName
    {
        DataCollectionStatus,
        StateCollectionStatus
    }

    /// <summary>
    /// Writes the collection status of a monitoring plan to the configuration store, at
    /// \Config\System\&lt;status node&gt;\&lt;plan id&gt;: attributes State and DateTime, and one
    /// child per item with its State.
    /// </summary>
    public sealed class DataCollectionStatusUpdater
    {
        /// <summary>Names the stop event that the process starting a collector hands it.</summary>
        public const string StopEventVariable = "SCM_DCS_STOP_EVENT";

        private readonly IConfigServer configServer;

        public DataCollectionStatusUpdater(IConfigServer configServer)
        {
            this.configServer = configServer;
        }

        /// <summary>
        /// The stop event named in the environment (StopEventVariable) by the process that started
        /// this one; null when none is named or it cannot be opened.
        /// </summary>
        public static EventWaitHandle ReadStopEvent()
        {
            string name = Environment.GetEnvironmentVariable(StopEventVariable);
            if (string.IsNullOrEmpty(name))
                return null;
            return EventWaitHandle.TryOpenExisting(name, out EventWaitHandle stopEvent) ? stopEvent : null;
        }

        public static string StatusPath(string mpId, StatusNodeName nodeName)
        {
            return string.Format(CultureInfo.InvariantCulture, "\\Config\\System\\{0}\\{1}", nodeName, mpId);
        }

        public void SetCollectionState(string mpId, DataCollectionStatus status, IDictionary<string, DataCollectionStatus> itemStatuses, StatusNodeName nodeName)
        {
            IACNode node = ACNodeFactory.CreateNode(mpId);
            node.Path = StatusPath(mpId, nodeName);
            node.SetAttribute("State", status.ToString());
            node.SetAttribute("DateTime", DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture));
            foreach (KeyValuePair<string, DataCollectionStatus> item in itemStatuses)
                node.AddChild(item.Key).SetAttribute("State", item.Value.ToString());
            configServer.Store(node, EnumStoreMode.CreatePath | EnumStoreMode.Replace);
        }
    }
}
