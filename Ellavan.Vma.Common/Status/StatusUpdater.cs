// Part of Ellavan.Vma.Common, missing from the tree and written from its callers (177): the status
// of a VMA run in the configuration store, at \Vma\Statuses\<installation id>\<status node>:
// StatusDateTime, State and ItemStatuses\<item path> State.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ellavan.AuditCore;
using Ellavan.Vma.Common.Configurations;

namespace Ellavan.Vma.Common
{
    public class StatusUpdater
    {
        public const string DefaultStatusNodeName = "Vma";
        public const string SITStatusNodeName = "VmaSitCollect";
        public const string SITUploadStatusNodeName = "VmaSitUpload";
        public const string SummariesStatusNodeName = "VmaSummaries";
        public const string StatisticStatusNodeName = "VmaReporter";

        public const string Running = "Running";
        public const string Success = "Success";
        public const string Warning = "Warning";
        public const string Error = "Error";
        public const string Canceled = "Canceled";

        public const string StateAttribute = "State";
        public const string StatusDateTimeAttribute = "StatusDateTime";
        public const string ItemStatusesNode = "ItemStatuses";

        private static readonly TimeSpan RefreshTime = TimeSpan.FromMinutes(1);

        private readonly string _productInstallationId;
        private readonly CancellationToken _token;
        private readonly string[] _nodeNames;
        private readonly ManualResetEventSlim _stopped = new ManualResetEventSlim();

        public StatusUpdater(string productInstallationId, CancellationToken token, string statusNodeName, string[] additionalStatusNodeNames)
        {
            _productInstallationId = productInstallationId;
            _token = token;
            _nodeNames = new[] { statusNodeName }.Concat(additionalStatusNodeNames ?? new string[0]).ToArray();

            using (var node = ConfigServerFactory.GetInstance().RetrieveByPathIfExists(StatusPath(statusNodeName)))
            {
                InitialStatusDateTime = node?.GetAttributeString(StatusDateTimeAttribute, null);
                InitialItemsStatus = node?.CheckChildByName(ItemStatusesNode)?.ChildrenDict
                    .ToDictionary(p => p.Key, p => p.Value.GetAttributeString(StateAttribute, null))
                    ?? new Dictionary<string, string>();
            }
        }

        /// <summary>The item states that the previous run wrote (item path → state).</summary>
        public IEnumerable<KeyValuePair<string, string>> InitialItemsStatus { get; }

        /// <summary>When the previous status was written (round-trip text); null when none was.</summary>
        public string InitialStatusDateTime { get; }

        public string StatusPath(string nodeName) => CollectorConfigStorePaths.StatusesPath + @"\" + _productInstallationId + @"\" + nodeName;

        /// <summary>Writes Running now and refreshes its time each minute until the final status.</summary>
        public void StartAsync()
        {
            Write(Running, null);
            Task.Run(() =>
            {
                while (!_stopped.Wait(RefreshTime) && !_token.IsCancellationRequested)
                    Write(Running, null);
            });
        }

        /// <summary>
        /// Silent stops the per-record progress count while one long step (163's session import)
        /// runs; Normal counts again.
        /// </summary>
        public void SetUpdateMode(UpdateStatusMode mode)
        {
            _mode = mode;
        }

        /// <summary>Counts one more processed record, unless the mode is Silent.</summary>
        public void IncrementUpdateCount()
        {
            if (_mode == UpdateStatusMode.Normal)
                Interlocked.Increment(ref _updateCount);
        }

        /// <summary>The records counted so far.</summary>
        public int UpdateCount => _updateCount;

        private volatile UpdateStatusMode _mode = UpdateStatusMode.Normal;
        private int _updateCount;

        /// <summary>The final state of the run, taken from its result.</summary>
        public void WriteStatus(CollectResult result)
        {
            WriteStatus(result, null);
        }

        public void WriteStatus(CollectResult result, IDictionary<string, string> itemsStatus)
        {
            _stopped.Set();
            Write(GetState(result), itemsStatus);
        }

        public static string GetState(CollectResult result)
        {
            if ((result & (CollectResult.Error | CollectResult.Failed | CollectResult.LoadFullConfigurationFail | CollectResult.ApiNotAvailable)) != 0)
                return Error;
            if (result.HasFlag(CollectResult.Canceled))
                return Canceled;
            return result.HasFlag(CollectResult.Warning) ? Warning : Success;
        }

        private void Write(string state, IDictionary<string, string> itemsStatus)
        {
            try
            {
                foreach (var name in _nodeNames)
                {
                    var node = ACNodeFactory.CreateNode(name);
                    node.Path = StatusPath(name);
                    node.SetAttribute(StatusDateTimeAttribute, DateTime.UtcNow.ToString("o"));
                    node.SetAttribute(StateAttribute, state);
                    if (itemsStatus != null)
                    {
                        var items = node.AddChild(ItemStatusesNode);
                        foreach (var item in itemsStatus)
                            items.AddChild(item.Key).SetAttribute(StateAttribute, item.Value);
                    }
                    ConfigServerFactory.GetInstance().Store(node, itemsStatus != null ? EnumStoreMode.CreatePath | EnumStoreMode.Replace : EnumStoreMode.CreatePath);
                }
                Trace.TraceInformation($"Status {state} written for {_productInstallationId}");
            }
            catch (Exception ex)
            {
                Trace.TraceError("Unable to write the status: " + ex);
            }
        }
    }

    public enum UpdateStatusMode
    {
        Normal,
        Silent
    }

    /// <summary>Hears each scope item's result and the end of the whole collection.</summary>
    public abstract class ResultReporter
    {
        public abstract void StoreCollectResult(string itemPath, CollectResult result);
        public abstract void DataCollectionCompleted(CollectResult result);
    }

    /// <summary>Writes the run's status with the state of each configured scope item.</summary>
    public sealed class ItemStatusCallback : ResultReporter
    {
        private readonly StatusUpdater _statusUpdater;
        private readonly Dictionary<string, string> _items = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public ItemStatusCallback(StatusUpdater statusUpdater, IEnumerable<string> configuredScopeItemNames)
        {
            _statusUpdater = statusUpdater;
            foreach (var name in configuredScopeItemNames)
                _items[name] = null;
        }

        public override void StoreCollectResult(string itemPath, CollectResult result)
        {
            lock (_items)
                _items[itemPath] = StatusUpdater.GetState(result);
        }

        /// <summary>Items that gave no result take the state of the whole run.</summary>
        public override void DataCollectionCompleted(CollectResult result)
        {
            string state = StatusUpdater.GetState(result);
            lock (_items)
                _statusUpdater.WriteStatus(result, _items.ToDictionary(p => p.Key, p => p.Value ?? state));
        }
    }
}
