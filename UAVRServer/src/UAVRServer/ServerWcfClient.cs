// Missing from the tree: written from its callers (AgentRequestProcessor, DownloadManager) over
// the agent's WCF client, ClntUAVRAgent.
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Ellavan.UAVR.Configuration;
using UAVR.Common;

namespace UAVRServer
{
    /// <summary>
    /// The connection to one computer's agent: ClntUAVRAgent with the client endpoint of
    /// UAVRServer.exe.config (binding, port, path), its host replaced by the computer's name.
    /// </summary>
    internal class ServerWcfClient : IDisposable
    {
        private readonly ClntUAVRAgent client;

        public ServerWcfClient(string computerName)
        {
            client = new ClntUAVRAgent();
            var address = new UriBuilder(client.Endpoint.Address.Uri) { Host = computerName };
            client.Endpoint.Address = new EndpointAddress(address.Uri);
        }

        public Uri Address => client.Endpoint.Address.Uri;

        public Version Version => client.Version;

        public byte[] GetConfigurationHash() => client.GetConfigurationHash();

        public void UpdateConfiguration(AgentConfiguration configuration) => client.UpdateConfiguration(configuration);

        public IEnumerable<string> GetSessionList() => client.GetSessionList();

        public SessionInfo GetSessionInfo(string sessionName) => client.GetSessionInfo(sessionName);

        public IEnumerable<string> GetSessionFileList(string sessionName) => client.GetSessionFileList(sessionName);

        public SessionFileInfo GetSessionFileInfo(string sessionName, string fileName) => client.GetSessionFileInfo(sessionName, fileName);

        public int ReadSessionFile(string sessionName, string fileName, long offset, int count, out byte[] bytes) =>
            client.ReadSessionFile(sessionName, fileName, offset, count, out bytes);

        public bool DeleteSession(string sessionName) => client.DeleteSession(sessionName);

        /// <summary>Closes the channel; one that faulted is aborted.</summary>
        public void Dispose()
        {
            try
            {
                if (client.State == CommunicationState.Faulted)
                    client.Abort();
                else
                    client.Close();
            }
            catch (Exception)
            {
                client.Abort();
            }
        }
    }
}
