using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Ellavan.AuditCore;
using Ellavan.Common.Reporting.MailNotification;
using Ellavan.Common.Reporting.MailNotification.Common;
using Ellavan.Interop.EmailNotificationClient;
using Xunit;

namespace Security.Tests
{
    [Collection("AuditCoreData")]
    public class P053MailNotificationTests : IDisposable
    {
        private readonly string dataFolder = Path.Combine(Path.GetTempPath(), "mailnotification-" + Guid.NewGuid().ToString("N"));

        public P053MailNotificationTests()
        {
            Environment.SetEnvironmentVariable("ELLAVAN_AUDITCORE_DATA", dataFolder);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("ELLAVAN_AUDITCORE_DATA", null);
            try { Directory.Delete(dataFolder, true); } catch (IOException) { }
        }

        private static IACNode Field(MailSender sender, string name) =>
            (IACNode)typeof(MailSender).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(sender);

        private static string LogMessage(IACNode reply) =>
            (string)typeof(MailSender).Assembly.GetType("ReportNodeBuilder")
                .GetMethod("BuildLogMessage", BindingFlags.Public | BindingFlags.Static).Invoke(null, new object[] { reply });

        [Fact]
        public void Init_BuildsReportInClientFormat_ThenFailsWithoutNativeComponent()
        {
            Guid plan = Guid.NewGuid(), system = Guid.NewGuid();
            var sender = new MailSender(XsltPack.ActiveDirectory, plan, system, new[] { "a@corp.local", "b@corp.local" }, dataFolder);

            // The e-mail client is native; the factory cannot load it here and Init fails after
            // the report nodes are built.
            Assert.Throws<TypeInitializationException>(() =>
                sender.Init(new ReportMetaInfo { ProductDisplayName = "AD", ProductCode = "ADA", ComputerFqdn = "srv.corp.local", LicenseType = "Trial", DaysLeft = 3 }, "Subject", true, CollectionState.Success));

            var recipients = Field(sender, "m_recepientsNode");
            Assert.Equal(Constants.EmailsNodeName, recipients.Name);
            Assert.Equal(new[] { "a@corp.local", "b@corp.local" }, recipients.Children.Select(c => c.GetAttributeString(Constants.EmailValueName)));
            Assert.All(recipients.Children, c => Assert.True(c.GetAttributeBool(Constants.EmailEnabledAttributeName)));

            var header = Field(sender, "m_headerNode");
            Assert.Equal("ActiveDirectory", header.GetAttributeString(Constants.XsltPackAttributeName));
            Assert.Equal(system.ToString(), header.GetAttributeString(Constants.CollectorGUIDAttributeName));
            Assert.Equal(plan.ToString(), header.GetAttributeString(Constants.ManagedObjectGUIDAttributeName));

            var summary = Field(sender, "m_configurationNode");
            Assert.Equal("Subject", summary.GetAttributeString(Constants.EmailSubjectAttributeName));
            Assert.Equal("Success", summary.GetAttributeString(Constants.StateAttributeName));
            var license = summary.GetChildByName(Constants.MetadataNodeName).GetChildByName(Constants.LicenseNodeName);
            Assert.Equal(3, license.GetAttributeInt32(Constants.DaysLeftAttributeName));

            // The caller's using block disposes the sender with no client.
            sender.Dispose();
        }

        [Fact]
        public void SendResult_AcceptedIsSuccess_ErrorGivesReasonAndFailedAddresses()
        {
            var accepted = ACNodeFactory.CreateNode("Result");
            accepted.SetAttribute(Constants.AttrSendEmailResult, Constants.ResultAcceptedValue);
            Assert.Null(LogMessage(accepted));

            var busy = ACNodeFactory.CreateNode("Result");
            busy.SetAttribute(Constants.AttrSendEmailResult, Constants.ResultBusyValue);
            Assert.Equal(Const.WarningRetryInALittle, LogMessage(busy));

            var error = ACNodeFactory.CreateNode("Result");
            error.SetAttribute(Constants.AttrSendEmailResult, Constants.ResultErrorValue);
            error.SetAttribute(Constants.AttrErrorString, "relay refused");
            var details = error.AddChild(Const.TableInfo);
            details.SetAttribute("a@corp.local", Constants.ResultAcceptedValue);
            details.SetAttribute("b@corp.local", "550");
            var message = LogMessage(error);
            Assert.Contains("relay refused", message);
            Assert.Contains("status on b@corp.local - 550", message);
            Assert.DoesNotContain("a@corp.local", message);
        }
    }
}
