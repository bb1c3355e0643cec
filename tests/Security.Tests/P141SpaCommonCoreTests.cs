using System;
using System.IO;
using System.Reflection;
using Ellavan.AuditCore;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.Configurations.Interfaces;
using Xunit;

namespace Security.Tests
{
    public class P141SpaCommonCoreTests
    {
        [Fact]
        public void ExcludedEventLogIdFile_DropsCommentsAndInvalidIds()
        {
            var file = Path.GetTempFileName();
            try
            {
                File.WriteAllLines(file, new[] { "# excluded events", "4624", " 4625 ", "46x", "4624" });
                var ids = ManagedObjectConfigurationHelper.LoadExcludedEventLogId(file);
                Assert.Equal(new[] { 4624, 4625 }, ids);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void MissingExclusionFile_GivesEmptyCaseInsensitiveSet()
        {
            var set = ManagedObjectConfigurationHelper.LoadExcludedAccounts(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")));
            Assert.Empty(set);
            set.Add("DOMAIN\\User");
            Assert.Contains("domain\\user", set);
        }

        [Fact]
        public void ExecuteNoThrowFunction_HandlesErrorsButLetsCancellationThrough()
        {
            Exception handled = null;
            var result = ActionHelper.ExecuteNoThrowFunction<bool>(() => throw new InvalidOperationException(), ex => handled = ex,
                exceptionTypesNotToCatch: new[] { typeof(OperationCanceledException) });
            Assert.False(result);
            Assert.IsType<InvalidOperationException>(handled);

            Assert.Throws<OperationCanceledException>(() => ActionHelper.ExecuteNoThrowFunction<bool>(() => throw new OperationCanceledException(),
                ex => { }, exceptionTypesNotToCatch: new[] { typeof(OperationCanceledException) }));
        }

        [Theory]
        [InlineData(false, false, EmailReportType.Csv | EmailReportType.Zip | EmailReportType.Alerts, EmailReportType.Alerts)]
        [InlineData(true, false, EmailReportType.Zip | EmailReportType.Alerts, EmailReportType.Csv | EmailReportType.Alerts)]
        public void SummaryNotification_StoredCsvAndZipSettingsReplaceTheCurrentOnes(bool csv, bool zip, EmailReportType current, EmailReportType expected)
        {
            var node = ACNodeFactory.CreateNode("SummaryNotification");
            node.SetAttribute("AttachDetailsAsCSV", csv);
            node.SetAttribute("CompressAttachments", zip);
            var result = typeof(ConfigurationHelper).GetMethod("GetEmailReportType", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { node, current });
            Assert.Equal(expected, result);
        }
    }
}
