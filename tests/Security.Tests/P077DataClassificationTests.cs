using System;
using Ellavan.CommonAPI.Diagnostics;
using Ellavan.DataClassification;
using Ellavan.DataClassification.Interfaces;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// 077 (Ellavan.DataClassification): the merged settings reader keeps the Try pattern of the
    /// core settings reader it is given.
    /// </summary>
    public class P077DataClassificationTests
    {
        /// <summary>Core settings reader for a folder whose settings file cannot be read.</summary>
        sealed class UnreadableCoreSettings : IDataClassificationSettingsReader<DataDiscoveryCoreConfiguration>
        {
            public bool TryRead(out DataDiscoveryCoreConfiguration configuration, string folderPath) { configuration = null; return false; }
            public DataDiscoveryCoreConfiguration Read(string folderPath) => throw new InvalidOperationException(folderPath);
            public bool Exists(string folderPath) => false;
            public DataDiscoveryCoreConfiguration ReadTemplate() => throw new NotSupportedException();
        }

        [Fact]
        public void TryRead_ReturnsFalse_WhenTheCoreSettingsCannotBeRead()
        {
            var reader = new DataClassificationSettingsReader(new UnreadableCoreSettings(), Guid.NewGuid(), null, new NullLogWriter());
            Assert.False(reader.TryRead(out var configuration, "folder"));
            Assert.Null(configuration);
        }
    }
}
