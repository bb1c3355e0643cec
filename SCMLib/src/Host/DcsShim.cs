// Part of SCMLib, missing from the tree and written from its callers: 166 DcsShim (ShimLauncher) is
// the client, 168 Ellavan.WSA.Host (AuditHostService) runs the monitor.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Net.Sockets;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using SCMLib.LogManagement;
using SCMLib.ServerAnalysis;

namespace SCMLib.DcsShim
{
    /// <summary>What a shim collects: state data (/Data), events (/Event) or events of the second kind (/Event2).</summary>
    public enum DataType
    {
        State,
        Event,
        Event2
    }

    /// <summary>A shim's request: the monitoring plan, what it collects and under which log parent.</summary>
    [Serializable]
    public sealed class DcsShimData
    {
        public DcsShimData(DataType dataType, string mpId, string logParentId, bool isCheckDataCollection)
        {
            DataType = dataType;
            MpId = mpId;
            LogParentId = logParentId;
            IsCheckDataCollection = isCheckDataCollection;
        }

        public DataType DataType { get; }
        public string MpId { get; }
        public string LogParentId { get; }
        public bool IsCheckDataCollection { get; }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "MpId={0}, DataType={1}, LogParentId={2}, IsCheckDataCollection={3}", MpId, DataType, LogParentId, IsCheckDataCollection);
        }
    }

    /// <summary>A running shim: the name of its own stop event and its process id.</summary>
    [Serializable]
    public sealed class DcsShimInfo
    {
        public DcsShimInfo(string stopEventName, int processId)
        {
            StopEventName = stopEventName;
            ProcessId = processId;
        }

        public string StopEventName { get; }
        public int ProcessId { get; }
    }

    /// <summary>What the host serves to shims over .NET Remoting.</summary>
    public interface IDcsShimListener
    {
        void NotifyShimListener(DcsShimInfo shimInfo, DcsShimData shimData);
        bool CheckState(DcsShimData shimData, int processId);
    }

    /// <summary>
    /// The host's list of running shims, one per monitoring plan and data type. A new registration
    /// for the same plan and type takes the place of the one before it, so the shim it replaces
    /// finds itself dropped at its next CheckState and ends. A shim whose process has ended is
    /// dropped too.
    /// </summary>
    public sealed class DcsShimListener : MarshalByRefObject, IDcsShimListener
    {
        private readonly Dictionary<string, DcsShimInfo> shims = new Dictionary<string, DcsShimInfo>(StringComparer.OrdinalIgnoreCase);

        private static string Key(DcsShimData shimData)
        {
            return shimData.MpId + "|" + shimData.DataType;
        }

        public void NotifyShimListener(DcsShimInfo shimInfo, DcsShimData shimData)
        {
            lock (shims)
            {
                shims[Key(shimData)] = shimInfo;
            }
            Tracer.TraceFormatInfo("DCS shim registered: process {0}, stop event {1}, {2}", shimInfo.ProcessId, shimInfo.StopEventName, shimData);
        }

        public bool CheckState(DcsShimData shimData, int processId)
        {
            lock (shims)
            {
                return shims.TryGetValue(Key(shimData), out DcsShimInfo shimInfo) && shimInfo.ProcessId == processId;
            }
        }

        /// <summary>The shims registered now.</summary>
        public int Count
        {
            get
            {
                lock (shims)
                {
                    return shims.Count;
                }
            }
        }

        /// <summary>Drops the shims whose process is no longer running.</summary>
        internal void DropEnded()
        {
            lock (shims)
            {
                var ended = new List<string>();
                foreach (KeyValuePair<string, DcsShimInfo> shim in shims)
                {
                    if (!IsRunning(shim.Value.ProcessId))
                        ended.Add(shim.Key);
                }
                foreach (string key in ended)
                {
                    Tracer.TraceFormatInfo("DCS shim of {0} (process {1}) has ended.", key, shims[key].ProcessId);
                    shims.Remove(key);
                }
            }
        }

        internal void Clear()
        {
            lock (shims)
            {
                shims.Clear();
            }
        }

        private static bool IsRunning(int processId)
        {
            try
            {
                using (Process process = Process.GetProcessById(processId))
                {
                    return !process.HasExited;
                }
            }
            catch (ArgumentException)
            {
                return false;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }

    /// <summary>
    /// The host's thread that serves DcsShimListener to the shims on the loopback TCP channel
    /// (DcsShimListenerClient.Url) and drops the shims that have ended, every 5 seconds, until stopped.
    /// </summary>
    public sealed class DcsShimMonitor : ThreadWrapper
    {
        public DcsShimMonitor(ServerMonitor serverMonitor)
        {
            ServerMonitor = serverMonitor;
            Listener = new DcsShimListener();
        }

        public ServerMonitor ServerMonitor { get; }

        public DcsShimListener Listener { get; }

        protected override void ThreadImpl()
        {
            IDictionary properties = new Hashtable
            {
                ["name"] = "DcsShimMonitor",
                ["port"] = DcsShimListenerClient.Port,
                ["bindTo"] = "127.0.0.1"
            };
            var channel = new TcpServerChannel(properties, new BinaryServerFormatterSinkProvider());
            ChannelServices.RegisterChannel(channel, false);
            try
            {
                RemotingServices.Marshal(Listener, DcsShimListenerClient.ObjectUri, typeof(IDcsShimListener));
                Tracer.TraceFormatInfo("DCS Shim Monitor serves {0}.", DcsShimListenerClient.Url);
                while (!WaitForStop(5000))
                    Listener.DropEnded();
            }
            finally
            {
                RemotingServices.Disconnect(Listener);
                channel.StopListening(null);
                ChannelServices.UnregisterChannel(channel);
                Listener.Clear();
                Tracer.TraceFormatInfo("DCS Shim Monitor stopped serving {0}.", DcsShimListenerClient.Url);
            }
        }
    }

    /// <summary>
    /// A shim's connection to the host's DcsShimListener over the loopback TCP channel. A host that
    /// cannot be reached raises RemotingException.
    /// </summary>
    public sealed class DcsShimListenerClient
    {
        public const int Port = 9013;
        public const string ObjectUri = "DcsShimListener";
        public static readonly string Url = string.Format(CultureInfo.InvariantCulture, "tcp://127.0.0.1:{0}/{1}", Port, ObjectUri);

        private static readonly object SyncRoot = new object();
        private static DcsShimListenerClient instance;

        private TcpClientChannel channel;
        private readonly IDcsShimListener listener;

        private DcsShimListenerClient()
        {
            channel = new TcpClientChannel("DcsShimListenerClient_" + Guid.NewGuid().ToString("N"), new BinaryClientFormatterSinkProvider());
            ChannelServices.RegisterChannel(channel, false);
            listener = (IDcsShimListener)Activator.GetObject(typeof(IDcsShimListener), Url);
        }

        public static DcsShimListenerClient Instance
        {
            get
            {
                lock (SyncRoot)
                {
                    return instance ?? (instance = new DcsShimListenerClient());
                }
            }
        }

        public void NotifyShimListener(DcsShimInfo shimInfo, DcsShimData shimData)
        {
            Call(() => { listener.NotifyShimListener(shimInfo, shimData); return true; });
        }

        /// <summary>True while the host still has this process as the shim of the plan.</summary>
        public bool CheckState(DcsShimData shimData, int processId)
        {
            return Call(() => listener.CheckState(shimData, processId));
        }

        public void UnRegisterClientChannel()
        {
            lock (SyncRoot)
            {
                if (channel != null)
                {
                    ChannelServices.UnregisterChannel(channel);
                    channel = null;
                }
                instance = null;
            }
        }

        private static T Call<T>(Func<T> call)
        {
            try
            {
                return call();
            }
            catch (SocketException ex)
            {
                throw new RemotingException("The DCS shim listener at " + Url + " cannot be reached: " + ex.Message, ex);
            }
        }
    }
}
