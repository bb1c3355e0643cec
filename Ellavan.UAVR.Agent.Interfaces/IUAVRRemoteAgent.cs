// Part of Ellavan.UAVR.Agent.Interfaces, missing from the tree and written from its client
// (175 ClntUAVRAgent) and its host (174 Service).
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Ellavan.UAVR.Configuration;
using UAVR.Common;

namespace Ellavan.UAVR.Agent.Interfaces
{
    /// <summary>What the UAVR server asks of an agent: its version, its configuration and its recorded sessions.</summary>
    [ServiceContract]
    public interface IUAVRRemoteAgent
    {
        Version Version { [OperationContract] get; }

        /// <summary>The hash of the configuration in force, null when none was received.</summary>
        [OperationContract]
        byte[] GetConfigurationHash();

        [OperationContract]
        void UpdateConfiguration(AgentConfiguration value);

        [OperationContract]
        IEnumerable<string> GetSessionList();

        [OperationContract]
        SessionInfo GetSessionInfo(string sessionName);

        [OperationContract]
        IEnumerable<string> GetSessionFileList(string sessionName);

        [OperationContract]
        SessionFileInfo GetSessionFileInfo(string sessionName, string fileName);

        [OperationContract]
        int ReadSessionFile(string sessionName, string fileName, long offset, int count, out byte[] bytes);

        [OperationContract]
        bool DeleteSession(string sessionName);
    }
}
