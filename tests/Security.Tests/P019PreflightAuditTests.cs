using Ellavan.ADA.PreflightAudit.Handler;
using Ellavan.AuditCore;
using Ellavan.CoreTransport.Services;
using Xunit;

namespace Security.Tests
{
    [Collection("AuditCoreData")]
    public class P019PreflightAuditTests : AuditCoreTestBase
    {
        const string ServiceName = "Service.PreflightAudit";

        class PreflightAuditService : CoreServiceBase
        {
            public PreflightAuditService() : base(ServiceName, new AuditConfigCommandFactory()) { }
        }

        /// <summary>A request as the broker carries it: scalar parameters as attributes, node parameters as children.</summary>
        static IACNode Request(string command, string accountParameter, IACNode configuration)
        {
            var request = ACNodeFactory.CreateNode(command);
            request.SetAttribute("DomainName", "127.0.0.1:1"); // loopback, no directory listens there
            var account = ACNodeFactory.CreateNode(accountParameter);
            account.SetAttribute("DomainDNSName", "example.test");
            account.SetAttribute("Username", "auditor");
            account.SetAttribute("Password", "pwd");
            request.AddChild(account);
            request.AddChild(configuration);
            return request;
        }

        static IACNode Setting(string name, string attribute, params string[] values)
        {
            var node = ACNodeFactory.CreateNode(name);
            node.NodeType = "setting";
            if (values.Length > 1) node.SetAttribute(attribute, values); else node.SetAttribute(attribute, values[0]);
            return node;
        }

        /// <summary>The stored template: one policy per naming context, everyone's successful writes.</summary>
        static IACNode Template(string namingContext)
        {
            var configuration = ACNodeFactory.CreateNode("Configuration");
            var policy = ACNodeFactory.CreateNode(namingContext);
            policy.NodeType = "policy";
            policy.AddChild(Setting("Principal", "value", "S-1-1-0"));
            policy.AddChild(Setting("AuditFlags", "value", "Success"));
            policy.AddChild(Setting("InheritanceType", "value", "All"));
            policy.AddChild(Setting("AccessMask", "value", "16", "32"));
            configuration.AddChild(policy);
            return configuration;
        }

        static IACNode Send(IACNode request)
        {
            using (var client = CServiceClient.OpenACService(ServiceName))
                return client.ProcessRequest(request);
        }

        // Each command reaches its own handler through the broker. The schema partition has no
        // SACL branch, so SetSacl ends in its own "cannot write" error; the directory and Exchange
        // lookups go over LDAP, which fails here, and come back as error replies.
        [Fact]
        public void Commands_ThroughTheBroker_ReachTheirHandlers_AndFailThroughTheirErrorPaths()
        {
            var service = new PreflightAuditService();
            service.Start();
            try
            {
                // GetSacl opens its identity translator (LDAP) before it looks at the naming
                // context; that connection is what fails here.
                var getSacl = Send(Request("GetSacl", "CredentialUsername", Template("Schema")));
                Assert.Equal(1, getSacl.GetAttributeInt32("State"));
                Assert.False(string.IsNullOrEmpty(getSacl.GetAttributeString("ExceptionInfo")));

                var applied = ACNodeFactory.CreateNode("Configuration");
                var schema = ACNodeFactory.CreateNode("Schema");
                schema.SetAttribute("Sid", "S-1-1-0");
                schema.SetAttribute("AccessMask16", "INCLUDE_SACL_APPLY");
                applied.AddChild(schema);
                var setSchema = Send(Request("SetSacl", "SecurityInfo", applied));
                Assert.Equal(1, setSchema.GetAttributeInt32("State"));
                Assert.Equal("Cannot write the audit list (SACL) of the naming context.", setSchema.GetAttributeString("ExceptionInfo"));

                var auditLog = Send(Request("GetAuditLog", "CredentialUsername", Template("CmdletExecutionLoggingWithDefaultProperties")));
                Assert.Equal(1, auditLog.GetAttributeInt32("State"));
                Assert.False(string.IsNullOrEmpty(auditLog.GetAttributeString("ExceptionInfo")));
            }
            finally
            {
                service.Dispose();
            }
        }
    }
}
