using System;
using System.IO;
using System.Xml.Serialization;
using Ellavan.CommonAPI.Common;
using Ellavan.CommonAPI.Diagnostics;
using Xunit;

namespace Security.Tests
{
    public class P071CommonApiTests
    {
        [XmlRoot("Options")]
        public class Options
        {
            public int Interval { get; set; }
        }

        private sealed class OptionsReader : XmlFileSettingsReader<Options>
        {
            public OptionsReader() : base("options.xml", "<Options><Interval>5</Interval></Options>", new NullLogWriter()) { }
        }

        [Fact]
        public void UserNameParserFactory_SplitsNt4AndUpnNames_AndRejectsOthers()
        {
            var nt4 = UserNameParserFactory.GetUserNameParser(@"CORP\alice");
            nt4.Parse(@"CORP\alice");
            Assert.Equal(("CORP", "alice"), (nt4.Domain, nt4.UserName));

            var upn = UserNameParserFactory.GetUserNameParser("bob@corp.example");
            upn.Parse("bob@corp.example");
            Assert.Equal(("corp.example", "bob"), (upn.Domain, upn.UserName));

            Assert.Throws<UserNameParseException>(() => new Nt4UserNameParser().Parse(@"a\b\c"));
        }

        [Fact]
        public void XmlFileSettingsReader_CreatesMissingFileFromTemplate_AndWrapsLoadFailures()
        {
            string folder = Path.Combine(Path.GetTempPath(), "P071_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                var reader = new OptionsReader();
                Assert.Equal(5, reader.Read(folder).Interval);
                Assert.True(reader.Exists(folder));

                reader.Write(folder, new Options { Interval = 9 });
                Assert.Equal(9, reader.Read(folder).Interval);

                string path = Path.Combine(folder, "options.xml");
                File.WriteAllText(path, "<Options><Interval>x");
                var error = Assert.Throws<XmlFileConfigurationException>(() => reader.Read(folder));
                Assert.Contains(path, error.Message);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void IsoDateTimeParser_ReadsItsOwnTextUnderAnyCurrentCulture()
        {
            var time = new DateTime(2024, 5, 6, 7, 8, 9, 10);
            var saved = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("ar-SA");
            try
            {
                Assert.Equal(time, IsoDateTimeParser.Parse(IsoDateTimeParser.ToString(time)));
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = saved;
            }
        }
    }
}
