using System;
using System.IO;
using Ellavan.CommonAPI.Diagnostics;
using Ellavan.DataClassification;
using Ellavan.DataClassification.Configuration;
using Ellavan.DDC.FileServersConfiguration;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// 077 (Ellavan.DataClassification): the merged settings reader keeps the Try pattern of the
    /// core settings file reader it is given.
    /// </summary>
    public class P077DataClassificationTests
    {
        [Fact]
        public void TryRead_ReturnsFalse_WhenTheCoreSettingsFileCannotBeRead()
        {
            var folder = Path.Combine(Path.GetTempPath(), "P077-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                File.WriteAllText(Path.Combine(folder, FileServersDataDiscoveryCoreSettingsFileReader.SettingsFileName), "<DDCCoreSettings>");
                var log = new NullLogWriter();
                var fileReader = new FileServersDataDiscoveryCoreSettingsFileReader(new EmptyRecordNamesMappingSettingsReader(), log);
                var reader = new DataClassificationSettingsReader(fileReader, Guid.NewGuid(), null, log);
                Assert.False(reader.TryRead(out var configuration, folder));
                Assert.Null(configuration);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
