// Part of Ellavan.UAVR.Configuration, missing from the tree and written from its callers (175
// AgentRequestProcessor, ServerConfiguration.GetAgentConfiguration): what an agent's configuration
// holds. Setting any part recomputes Hash, so the hash always describes what would be sent.
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Web.Script.Serialization;
using Configuration;

namespace Ellavan.UAVR.Configuration
{
    public partial class AgentConfiguration
    {
        bool configurationEnabled;
        int sessionReportInterval;
        VideoConfiguration videoConfiguration;
        ApplicationFilterConfiguration applicationFilterConfiguration;
        SessionConfiguration sessionConfiguration;
        UserFilterConfiguration userFilterConfiguration;

        [DataMember] public bool ConfigurationEnabled { get => configurationEnabled; set { configurationEnabled = value; Rehash(); } }

        /// <summary>Milliseconds between two reports of the agent.</summary>
        [DataMember] public int SessionReportInterval { get => sessionReportInterval; set { sessionReportInterval = value; Rehash(); } }

        [DataMember] public VideoConfiguration VideoConfiguration { get => videoConfiguration; set { videoConfiguration = value; Rehash(); } }

        [DataMember] public ApplicationFilterConfiguration ApplicationFilterConfiguration { get => applicationFilterConfiguration; set { applicationFilterConfiguration = value; Rehash(); } }

        [DataMember] public SessionConfiguration SessionConfiguration { get => sessionConfiguration; set { sessionConfiguration = value; Rehash(); } }

        [DataMember] public UserFilterConfiguration UserFilterConfiguration { get => userFilterConfiguration; set { userFilterConfiguration = value; Rehash(); } }

        /// <summary>A filter that lets no user's session be recorded (only listed users are, and none is listed).</summary>
        public static UserFilterConfiguration EmptyFilterConfiguration() =>
            new UserFilterConfiguration
            {
                useIncludeFilter = true,
                includeFilter = new List<UserFilterEntry>(),
                useExcludeFilter = false,
                excludeFilter = new List<UserFilterEntry>()
            };

        void Rehash()
        {
            var text = new JavaScriptSerializer().Serialize(new object[]
            {
                configurationEnabled, sessionReportInterval, videoConfiguration, applicationFilterConfiguration,
                sessionConfiguration, userFilterConfiguration
            });
            using (var sha = SHA1.Create())
                Hash = sha.ComputeHash(Encoding.UTF8.GetBytes(text));
        }
    }
}
