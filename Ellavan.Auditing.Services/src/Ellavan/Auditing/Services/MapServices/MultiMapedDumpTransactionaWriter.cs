/*
 * Writes serialized items to a temporary file while several map creators each index the item's
 * starting offset. Commit then writes every index and publishes the temp file to the data path.
 * Publishing goes through an injected action and defaults to a move that overwrites the target. As
 * with the single-map writer, Commit marks the writer committed on success or failure, Append then
 * throws, and Dispose removes the temp file only when Commit never ran. The map creators are
 * copied into a private list at construction.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Ellavan.Common;
using Ellavan.Common.Services.IO;

namespace Ellavan.Auditing.Services.MapServices
{
    public class MultiMapedDumpTransactionaWriter<TValue> : ITransactionalWriter<TValue>
    {
        private readonly string dataFilePath;
        private readonly ISerializer<TValue> serializer;
        private readonly Action<string, string> dataPublishAction;
        private readonly List<IMapCreator<TValue>> mapCreators = new List<IMapCreator<TValue>>();
        private FileStream fs;
        private readonly string tempFilePath;
        private bool isComitted;

        public MultiMapedDumpTransactionaWriter(string dataFilePath, ISerializer<TValue> serializer, IEnumerable<IMapCreator<TValue>> mapCreators, Action<string, string> dataPublishAction = null)
        {
            this.dataFilePath = dataFilePath;
            this.serializer = serializer;
            this.dataPublishAction = dataPublishAction;
            this.mapCreators.AddRange(mapCreators);
            // A null publish action falls back to moving the temp file over the data path,
            // overwriting any existing file.
            if (dataPublishAction != null)
            {
                this.dataPublishAction = dataPublishAction;
            }
            else
            {
                this.dataPublishAction = (s, t) => FileHelper.MoveFile(s, t, true);
            }
            string directory = Path.GetDirectoryName(dataFilePath);
            if (Directory.Exists(directory) == false)
            {
                Directory.CreateDirectory(directory);
            }
            this.tempFilePath = FileHelper.CreateTempFileName(directory);
        }

        public void Append(TValue item)
        {
            if (isComitted) throw new Exception(nameof(Ellavan.Auditing.Services.MapServices.MultiMapedDumpTransactionaWriter<TValue>) + "\"" + dataFilePath + "\"" + Resources.txt_WasCommittedEarlier);

            if (fs == null)
            {
                // Opened on the first Append only. FileShare.ReadWrite lets other handles read or
                // write the temp file while this stream holds it open.
                fs = new FileStream(tempFilePath, FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite);
            }

            foreach (var mapCreator in mapCreators)
            {
                // Every creator gets the same offset, taken before serialization, so all indexes
                // point to the start of this item.
                mapCreator.Append(item, fs.Position);
            }

            serializer.Serialize(fs, item);
        }

        public void Append(IEnumerable<TValue> items)
        {
            foreach (var item in items) Append(item);
        }


        public void Commit()
        {
            try
            {
                // All maps are committed before the data is published, and if any one throws, the
                // catch deletes both files.
                foreach (var mapCreator in mapCreators)
                {
                    mapCreator.Commit();
                }
                fs?.Dispose();
                if (File.Exists(tempFilePath))
                {
                    dataPublishAction(tempFilePath, dataFilePath);
                    // Removes the temp file if the publish action left it in place, as an action
                    // that copies rather than moves would.
                    FileHelper.DeleteFileSafe(tempFilePath);
                }
                else
                {
                    // Without a temp file an empty data file is created, so a successful commit
                    // always leaves a file at the data path.
                    using (File.Create(dataFilePath))
                    {                        
                    }
                }
                this.isComitted = true;
            }
            catch (Exception ex)
            {
                // The failure is traced, both files are removed, the writer is marked committed so
                // Dispose skips cleanup, and the exception is rethrown.
                Trace.TraceError(Resources.txt_WriteDataToFilePropertiesErr, dataFilePath, ex);
                FileHelper.DeleteFileSafe(tempFilePath);
                FileHelper.DeleteFileSafe(dataFilePath);
                isComitted = true;
                throw;
            }
        }        

        public void Dispose()
        {
            if (isComitted) return;
            fs?.Dispose();
            FileHelper.DeleteFileSafe(tempFilePath);
        }
    }
}
