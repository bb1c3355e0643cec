// Part of Ellavan.UAVR.Configuration, missing from the tree and written from its callers (174, 175).
using System.Runtime.Serialization;

namespace Ellavan.UAVR.Configuration
{
    /// <summary>The configuration an agent receives; the server compares Hash with the agent's to skip an unchanged push.</summary>
    [DataContract]
    public partial class AgentConfiguration
    {
        [DataMember] public byte[] Hash { get; set; }
    }
}
