using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Ellavan.Auditing.Services.Database;
using Ellavan.Common.Services.IO;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// 054's TextSerializer as 102's file databases use it (one converter line per record), and
    /// the XmlWriter/XmlReader pair its audit log repositories write and read.
    /// </summary>
    public class P054TextSerializerTests : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), "p054ts-" + Guid.NewGuid().ToString("N"));

        public P054TextSerializerTests() { Directory.CreateDirectory(folder); }

        public void Dispose() { try { Directory.Delete(folder, true); } catch (IOException) { } }

        public class Group
        {
            public string Id;
            public string Name;
        }

        sealed class GroupConverter : BaseObjectTextConverter<Group>
        {
            protected override ObjectTextModel ConvertToProperties(Group obj)
            {
                var model = new ObjectTextModel();
                model.Properties["id"] = obj.Id;
                model.Properties["name"] = obj.Name;
                return model;
            }

            protected override Group ConvertFromProperties(ObjectTextModel model)
            {
                return new Group { Id = model.Properties["id"], Name = model.Properties["name"] };
            }
        }

        [Fact]
        public void FileDatabase_WithTextSerializer_ReadsBackEachRecord()
        {
            string path = Path.Combine(folder, "groups.db");
            using (var db = new FileDatabase<Group>(path, new TextSerializer<Group>(new GroupConverter())))
            {
                db.Append(new Group { Id = "1", Name = "Sales; Ünits" });
                db.Append(new Group { Id = "2", Name = "Ops" });
            }

            using (var db = new FileDatabase<Group>(path, new TextSerializer<Group>(new GroupConverter())))
            {
                var groups = db.ToList();
                Assert.Equal(new[] { "1|Sales; Ünits", "2|Ops" }, groups.Select(g => g.Id + "|" + g.Name));
            }
        }

        [Fact]
        public void XmlWriter_EventsReadBackInOrder_EmptyWriterGivesEmptyDocument()
        {
            string path = Path.Combine(folder, "events.xml"), empty = Path.Combine(folder, "empty.xml");
            using (var writer = new XmlWriter<Group>(path))
            {
                writer.Write(new Group { Id = "1", Name = "a" });
                writer.Write(new Group { Id = "2", Name = "b" });
            }
            using (new XmlWriter<Group>(empty)) { }

            using (var reader = new XmlReader<Group>(path))
            {
                Assert.Equal("1", reader.ReadEvent().Id);
                Assert.Equal("2", reader.ReadEvent().Id);
                Assert.Null(reader.ReadEvent());
            }
            using (var reader = new XmlReader<Group>(empty))
                Assert.Null(reader.ReadEvent());
        }

        public class Counted
        {
            public int Count;
        }

        [Fact]
        public void XmlReader_SafeReadEvent_ReportsBadEventAndGoesOn()
        {
            string path = Path.Combine(folder, "bad.xml");
            File.WriteAllText(path, "<Events><Counted><Count>x</Count></Counted><Counted><Count>3</Count></Counted></Events>");

            using (var reader = new XmlReader<Counted>(path))
            {
                Exception error;
                Assert.Equal(3, reader.SafeReadEvent(out error).Count);
                Assert.NotNull(error);
                Assert.Null(reader.SafeReadEvent(out error));
                Assert.Null(error);
            }
        }
    }
}
