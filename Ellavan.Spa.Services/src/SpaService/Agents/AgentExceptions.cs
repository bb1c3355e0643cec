// Written from their callers (SynchronizationTask, which catches them to log the agent events of EventsHelper; AgentManager throws them).
using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace Ellavan.Spa.Services.SpaService
{
    /// <summary>The farm answers through no SharePoint-side agent and no computer is set to deploy one to.</summary>
    [Serializable]
    public class AgentNotFoundException : Exception
    {
        public AgentNotFoundException(string centralAdministrationUrl, Exception innerException)
            : base(string.Format(CultureInfo.InvariantCulture, "The SharePoint agent was not found at '{0}'.", centralAdministrationUrl), innerException)
        {
        }

        protected AgentNotFoundException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>The SharePoint-side agent could not be deployed to the computer set for it; the message says why.</summary>
    [Serializable]
    public class DeployAgentException : Exception
    {
        public DeployAgentException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected DeployAgentException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
