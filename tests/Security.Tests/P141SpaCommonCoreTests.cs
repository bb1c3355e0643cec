using System;
using System.IO;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations;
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
    }
}
