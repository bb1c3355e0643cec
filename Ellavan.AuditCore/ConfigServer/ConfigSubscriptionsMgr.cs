// Part of Ellavan.AuditCore, the product's core, missing from the tree and written from its callers.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace Ellavan.AuditCore.ConfigServer
{
    /// <summary>
    /// The change journal of a data folder (journal.log): one line per modification,
    /// "sequence TAB kind TAB path TAB base64 node". Written under the folder lock by the store,
    /// read by the subscription managers of every process. It starts over when it grows past 4 MB;
    /// readers notice by the sequence numbers.
    /// </summary>
    internal static class ChangeJournal
    {
        const long MaxLength = 4 * 1024 * 1024;

        internal static string LogFile(string folder) => System.IO.Path.Combine(folder, "journal.log");
        static string SeqFile(string folder) => System.IO.Path.Combine(folder, "journal.seq");

        /// <summary>The last sequence number written; call under the folder lock.</summary>
        internal static long LastSeq(string folder)
        {
            return File.Exists(SeqFile(folder)) && long.TryParse(File.ReadAllText(SeqFile(folder)).Trim(), out long seq) ? seq : 0;
        }

        internal static void Append(string folder, IEnumerable<KeyValuePair<EnumNodeModifyContent, KeyValuePair<string, IACNode>>> changes)
        {
            long seq = LastSeq(folder);
            var text = new StringBuilder();
            foreach (var change in changes)
                text.Append(++seq).Append('\t').Append((uint)change.Key).Append('\t').Append(change.Value.Key).Append('\t')
                    .Append(Convert.ToBase64String(NodeCodec.ToBytes(change.Value.Value))).Append('\n');
            var log = LogFile(folder);
            using (var stream = new FileStream(log, File.Exists(log) && new FileInfo(log).Length > MaxLength ? FileMode.Create : FileMode.Append, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete))
            {
                var bytes = Encoding.UTF8.GetBytes(text.ToString());
                stream.Write(bytes, 0, bytes.Length);
            }
            File.WriteAllText(SeqFile(folder), seq.ToString());
        }

        internal sealed class Entry
        {
            internal long Seq;
            internal EnumNodeModifyContent Kind;
            internal string Path;
            internal string Data;
        }

        /// <summary>Reads the journal lines written since the last call.</summary>
        internal sealed class Reader
        {
            readonly string folder;
            long offset;
            long lastSeq;

            internal Reader(string folder)
            {
                this.folder = folder;
                using (new FolderLock(folder))
                {
                    lastSeq = LastSeq(folder);
                    offset = File.Exists(LogFile(folder)) ? new FileInfo(LogFile(folder)).Length : 0;
                }
            }

            internal List<Entry> ReadNew()
            {
                var entries = new List<Entry>();
                if (!File.Exists(LogFile(folder)))
                    return entries;
                using (var stream = new FileStream(LogFile(folder), FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                {
                    if (stream.Length < offset)
                        offset = 0;
                    stream.Position = offset;
                    var bytes = new byte[stream.Length - offset];
                    int read = 0;
                    while (read < bytes.Length)
                    {
                        int n = stream.Read(bytes, read, bytes.Length - read);
                        if (n <= 0) break;
                        read += n;
                    }
                    int end = Array.LastIndexOf(bytes, (byte)'\n', read - 1 < 0 ? 0 : read - 1);
                    if (read == 0 || end < 0)
                        return entries;
                    offset += end + 1;
                    foreach (var line in Encoding.UTF8.GetString(bytes, 0, end).Split('\n'))
                    {
                        var fields = line.Split('\t');
                        if (fields.Length != 4 || !long.TryParse(fields[0], out long seq) || seq <= lastSeq)
                            continue;
                        lastSeq = seq;
                        entries.Add(new Entry { Seq = seq, Kind = (EnumNodeModifyContent)uint.Parse(fields[1]), Path = fields[2], Data = fields[3] });
                    }
                }
                return entries;
            }
        }
    }

    /// <summary>
    /// The subscriptions of one process on one data folder. A background thread reads the change
    /// journal (every 200 ms, at once after a store in this process) and hands each started
    /// subscription the modifications it hears of, in one batch per read.
    /// </summary>
    internal sealed class ConfigSubscriptionsMgr : IConfigSubscriptionsMgr
    {
        static readonly Dictionary<string, ConfigSubscriptionsMgr> Managers = new Dictionary<string, ConfigSubscriptionsMgr>(StringComparer.Ordinal);

        readonly string folder;
        readonly List<Subscription> subscriptions = new List<Subscription>();
        readonly AutoResetEvent wake = new AutoResetEvent(false);
        ChangeJournal.Reader reader;
        Thread poller;

        ConfigSubscriptionsMgr(string folder)
        {
            this.folder = folder;
        }

        internal static ConfigSubscriptionsMgr For(string folder)
        {
            lock (Managers)
            {
                if (!Managers.TryGetValue(folder, out var manager))
                    Managers[folder] = manager = new ConfigSubscriptionsMgr(folder);
                return manager;
            }
        }

        internal static void Poke(string folder)
        {
            ConfigSubscriptionsMgr manager;
            lock (Managers)
                Managers.TryGetValue(folder, out manager);
            manager?.wake.Set();
        }

        public IConfigServerSubscription CreateSubscription(EnumSubscribeOptions options, EnumNodeModifyContent content, string path, SubscriptionCallback_t callback = null)
        {
            var subscription = new Subscription(this, options, content, ConfigStore.Normalize(path));
            if (callback != null)
                subscription.Triggered += callback;
            return subscription;
        }

        public IConfigServerSubscription CreateSubscription(EnumSubscribeOptions options, EnumNodeModifyContent content, string path, uint attribMask, SubscriptionCallback_t callback)
        {
            return CreateSubscription(options, content, path, callback);
        }

        public void RemoveSubscription(IConfigServerSubscription subscription)
        {
            lock (subscriptions)
                subscriptions.Remove(subscription as Subscription);
        }

        void Add(Subscription subscription)
        {
            lock (subscriptions)
            {
                if (reader == null)
                    reader = new ChangeJournal.Reader(folder);
                if (!subscriptions.Contains(subscription))
                    subscriptions.Add(subscription);
                if (poller == null)
                {
                    poller = new Thread(Poll) { IsBackground = true, Name = "AuditCore subscriptions" };
                    poller.Start();
                }
            }
        }

        void Poll()
        {
            while (true)
            {
                wake.WaitOne(200);
                try
                {
                    var entries = reader.ReadNew();
                    if (entries.Count == 0)
                        continue;
                    Subscription[] started;
                    lock (subscriptions)
                        started = subscriptions.ToArray();
                    foreach (var subscription in started)
                    {
                        var heard = entries.Where(subscription.Hears).Select(e => (ISubscribeModification)new Modification(e)).ToList();
                        if (heard.Count > 0)
                            subscription.Raise(false, heard);
                    }
                }
                catch (Exception ex)
                {
                    Trace.TraceError("AuditCore subscription delivery failed: " + ex);
                }
            }
        }

        sealed class Modification : ISubscribeModification
        {
            readonly ChangeJournal.Entry entry;
            IACNode data;

            internal Modification(ChangeJournal.Entry entry) { this.entry = entry; }
            internal Modification(EnumNodeModifyContent kind, IACNode node)
            {
                entry = new ChangeJournal.Entry { Kind = kind, Path = node.Path };
                data = node;
            }

            public EnumNodeModifyContent ModifyMask => entry.Kind;
            public string Path => entry.Path;
            public IACNode ModifiedData => data ?? (data = ConfigStore.Copy(NodeCodec.FromBytes(Convert.FromBase64String(entry.Data)), entry.Path, uint.MaxValue));
        }

        sealed class Subscription : IConfigServerSubscription
        {
            readonly ConfigSubscriptionsMgr manager;
            readonly EnumSubscribeOptions options;
            readonly EnumNodeModifyContent content;
            readonly string[] names;
            long startSeq = long.MaxValue;

            internal Subscription(ConfigSubscriptionsMgr manager, EnumSubscribeOptions options, EnumNodeModifyContent content, string path)
            {
                this.manager = manager;
                this.options = options;
                this.content = content;
                Path = path;
                names = ConfigStore.Split(path);
            }

            public string Path { get; }
            public event SubscriptionCallback_t Triggered;

            public void Start()
            {
                using (new FolderLock(manager.folder))
                    startSeq = ChangeJournal.LastSeq(manager.folder);
                manager.Add(this);
                if ((options & EnumSubscribeOptions.InitData) == 0)
                    return;
                var node = new ConfigStore(manager.folder).RetrieveByPathIfExists(Path);
                if (node == null)
                    return;
                var initial = new List<ISubscribeModification>();
                if ((options & EnumSubscribeOptions.Node) != 0)
                    initial.Add(new Modification(EnumNodeModifyContent.Data, node));
                if ((options & (EnumSubscribeOptions.Children | EnumSubscribeOptions.Subtree)) != 0)
                    initial.AddRange(node.Children.Select(child => new Modification(EnumNodeModifyContent.Data, child)));
                if (initial.Count > 0)
                    Raise(true, initial);
            }

            internal bool Hears(ChangeJournal.Entry entry)
            {
                if (entry.Seq <= startSeq || (entry.Kind & content) == 0)
                    return false;
                var entryNames = ConfigStore.Split(entry.Path);
                if (entryNames.Length < names.Length)
                    return false;
                for (int i = 0; i < names.Length; i++)
                    if (!string.Equals(names[i], entryNames[i], StringComparison.OrdinalIgnoreCase))
                        return false;
                int depth = entryNames.Length - names.Length;
                var scope = depth == 0 ? EnumSubscribeOptions.Node | EnumSubscribeOptions.Subtree
                    : depth == 1 ? EnumSubscribeOptions.Children | EnumSubscribeOptions.Subtree
                    : EnumSubscribeOptions.Subtree;
                return (options & scope) != 0;
            }

            internal void Raise(bool initial, IList<ISubscribeModification> modifications)
            {
                Triggered?.Invoke(this, initial, modifications);
            }
        }
    }
}
