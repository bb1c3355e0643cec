/*
 * WCF client proxy for the remote agent contract. Each member forwards straight to the channel,
 * with no caching, retries or error translation, so communication and service faults reach the
 * caller.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Ellavan.UAVR.Configuration;
using UAVR.Common;
using Ellavan.UAVR.Agent.Interfaces;

namespace UAVRServer
{
    /// <summary>
    /// WCF client proxy
    /// </summary>
    internal class ClntUAVRAgent : ClientBase<IUAVRRemoteAgent>, IUAVRRemoteAgent
    {
        #region IUAVRRemoteAgent Members

        /// <summary>
        /// Each read makes a remote call.
        /// </summary>
        public Version Version
        {
            get
            {
                return Channel.Version;
            }
        }

        public byte[] GetConfigurationHash()
        {
            return Channel.GetConfigurationHash();
        }

        public void UpdateConfiguration(Ellavan.UAVR.Configuration.AgentConfiguration value)
        {
            Channel.UpdateConfiguration(value);
        }
        #region Session manipulation

        public IEnumerable<string> GetSessionList()
        {
            return Channel.GetSessionList();
        }

        public SessionInfo GetSessionInfo(string sessionName)
        {
            return Channel.GetSessionInfo(sessionName);
        }

        public IEnumerable<string> GetSessionFileList(string sessionName)
        {
            return Channel.GetSessionFileList(sessionName);
        }

        public SessionFileInfo GetSessionFileInfo(string sessionName, string fileName)
        {
            return Channel.GetSessionFileInfo(sessionName, fileName);
        }

        /// <summary>
        /// Passes through the agent's count of bytes read and its buffer as returned; the count is
        /// not checked against the requested size here.
        /// </summary>
        public int ReadSessionFile(string sessionName, string fileName, long offset, int count, out byte[] bytes)
        {
            return Channel.ReadSessionFile(sessionName, fileName, offset, count, out bytes);
        }

        /// <summary>
        /// Returns the agent's boolean result as is; nothing here retries after a false.
        /// </summary>
        public bool DeleteSession(string sessionName)
        {
            return Channel.DeleteSession(sessionName);
        }
        #endregion
        #endregion
    }
}
