// Lost from the decompiled tree, written from its caller (StateInTimeSyncManagerRunner): watches
// this instance's state-in-time command node (SitCommandNode) and hands each change on.
using System;
using System.IO;
using Ellavan.AuditCore;
using Ellavan.Common.SitLib.Management.Configuration;

namespace Ellavan.Common.SitLib.Management.Diagnostics
{
    public sealed class ConfigFileWatcher : IDisposable
    {
        private readonly IConfigServer configServer;
        private readonly string auditedSystemId;
        private readonly SitCommandNode commandNode;
        private Action<string, IACNode> handler;

        public ConfigFileWatcher(IConfigServer configServer, string auditedSystemId)
        {
            this.configServer = configServer;
            this.auditedSystemId = auditedSystemId;
            commandNode = new SitCommandNode(configServer, auditedSystemId);
        }

        public void Start(Action<string, IACNode> handler)
        {
            this.handler = handler;
            commandNode.Subscribe(handler);
            commandNode.Start();
        }

        public void Stop(Action<string, IACNode> handler)
        {
            commandNode.Unsubscribe(handler);
            commandNode.Stop();
            this.handler = null;
        }

        /// <summary>
        /// Hands on a command node that was written before the subscription started.
        /// </summary>
        public void DoInitialLookup()
        {
            var current = handler;
            if (current == null)
                return;
            using (var node = configServer.RetrieveByPathIfExists(Path.Combine(StateInTimeConfigurationPaths.UpdateSITCommandNodeName, auditedSystemId)))
            {
                if (node != null)
                    current(auditedSystemId, node);
            }
        }

        public void Dispose()
        {
            commandNode.Dispose();
        }
    }
}
