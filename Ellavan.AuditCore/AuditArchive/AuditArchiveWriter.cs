// Part of Ellavan.AuditCore, the product's core, missing from the tree and written from its callers.
using System;
using System.IO;
using System.Text;
using Ellavan.AuditCore.ConfigServer;

namespace Ellavan.AuditCore
{
    public interface IAuditArchiveWriter
    {
        /// <summary>Writes one activity record node; gives the record's id.</summary>
        string PutOneRecord(IACNode node);
    }

    public interface IAuditArchiveBulkContainerFactory
    {
        /// <summary>An empty container; each record node is added to it as a child.</summary>
        IACNode MakeRecordsBulkContainer();
    }

    public interface IAuditArchiveBulkWriter
    {
        /// <summary>Writes every child of the container as one record.</summary>
        void PutRecordsBulk(IACNode containerNode);
    }

    public interface IAuditArchiveGenericWriter : IAuditArchiveWriter, IAuditArchiveBulkContainerFactory, IAuditArchiveBulkWriter
    {
    }

    public static class AuditArchiveWriterFactory
    {
        /// <summary>The writer of the audit archive in the data folder named now (see AuditCoreData).</summary>
        public static IAuditArchiveGenericWriter GetInstance()
        {
            return new AuditArchive.AuditArchiveWriter(AuditCoreData.Folder);
        }
    }
}

namespace Ellavan.AuditCore.AuditArchive
{
    /// <summary>
    /// Appends activity records to AuditArchive\records-YYYYMMDD.log in the data folder, one line a
    /// record: its id, a TAB and the record node in the binary node format (base64), under the
    /// folder lock so that writers in several processes do not interleave.
    /// </summary>
    internal sealed class AuditArchiveWriter : IAuditArchiveGenericWriter
    {
        readonly string folder;

        internal AuditArchiveWriter(string folder)
        {
            this.folder = folder;
        }

        public IACNode MakeRecordsBulkContainer() => ACNodeFactory.CreateNode("RecordsBulk");

        public string PutOneRecord(IACNode node)
        {
            if (node == null) throw new ArgumentNullException(nameof(node));
            return Append(new[] { node })[0];
        }

        public void PutRecordsBulk(IACNode containerNode)
        {
            if (containerNode == null) throw new ArgumentNullException(nameof(containerNode));
            Append(containerNode.Children);
        }

        string[] Append(IACNode[] records)
        {
            var ids = new string[records.Length];
            var text = new StringBuilder();
            for (int i = 0; i < records.Length; i++)
            {
                ids[i] = Guid.NewGuid().ToString();
                text.Append(ids[i]).Append('\t').Append(Convert.ToBase64String(NodeCodec.ToBytes(records[i]))).Append('\n');
            }
            var archive = System.IO.Path.Combine(folder, "AuditArchive");
            Directory.CreateDirectory(archive);
            using (new FolderLock(folder))
                File.AppendAllText(System.IO.Path.Combine(archive, "records-" + DateTime.UtcNow.ToString("yyyyMMdd") + ".log"), text.ToString());
            return ids;
        }
    }
}
