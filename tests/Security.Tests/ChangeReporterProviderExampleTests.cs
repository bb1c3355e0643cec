using System;
using System.IO;
using Xunit;

namespace Security.Tests
{
    /// <summary>The change-reporter provider example's command line.</summary>
    public class ChangeReporterProviderExampleTests
    {
        [Fact]
        public void SecondsThatAreNoNumber_EndInTheUsageError()
        {
            var error = new StringWriter();
            var old = Console.Error;
            Console.SetError(error);
            try
            {
                Assert.Equal(2, ChangeReporterProviderExample.Program.Main(new[] { "-seconds", "x" }));
            }
            finally
            {
                Console.SetError(old);
            }
            Assert.Contains("'x'", error.ToString());
        }
    }
}
