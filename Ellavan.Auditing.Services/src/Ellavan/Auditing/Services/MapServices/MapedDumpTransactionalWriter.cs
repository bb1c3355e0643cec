/*
 * Writes serialized items to a temporary file in the data file's directory while a map creator
 * indexes each item's starting byte offset by key. On Commit the index is written and the temp
 * file is moved over the data path. Success and failure both mark the writer as committed, after
 * which Append throws. Dispose deletes the temp file only if Commit never ran. MapIndex is a
 * serializable pair of a key and a stream position with accessor methods.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Ellavan.Common;
using Ellavan.Common.Services.IO;

namespace Ellavan.Auditing.Services.MapServices
{
    [Serializable]    
    internal sealed class MapIndex<TKey>
    {        
        private TKey key;        
        private long position;
        public TKey GetKey() => key;        
        public void SetKey(TKey value) => key = value;
        public long GetPosition() => position;
        public void SetPosition(long value) => position = value;
    }

    public class MapedDumpTransactionalWriter<TKey, TValue> : ITransactionalWriter<TValue>
    {
        private readonly string dataFilePath;
        private readonly ISerializer<TValue> serializer;
        private readonly IMapCreator<TValue> mapCreator;
        private FileStream fs;
        private readonly string tempFilePath;
        private bool isComitted;

        public MapedDumpTransactionalWriter(string dataFilePath, ISerializer<TValue> serializer, Func<TValue, TKey> keySelector, IObjectWriter<Dictionary<TKey, List<long>>> mapWriter)
        {
            this.dataFilePath = dataFilePath;
            this.serializer = serializer;
            this.mapCreator = new MapCreator<TKey, TValue>(keySelector, mapWriter);
            string directory = Path.GetDirectoryName(dataFilePath);
            if (Directory.Exists(directory) == false)
            {
                Directory.CreateDirectory(directory);
            }
            // The temp file sits in the same directory as the data file, which the constructor
            // creates if it is missing.
            tempFilePath = FileHelper.CreateTempFileName(directory);
        }

        public void Append(TValue item)
        {
            if (isComitted) throw new Exception(nameof(Ellavan.Auditing.Services.MapServices.MapedDumpTransactionalWriter<TKey, TValue>) + "\"" + dataFilePath + "\"" + Resources.txt_WasCommittedEarlier);

            if (fs == null)
            {
                // The stream is opened lazily on the first Append.
                fs = File.OpenWrite(tempFilePath);
            }

            // The offset is taken before serializing, so it marks where this item starts: the
            // first item is at 0, and if it takes 84 bytes the next is at 84.
            mapCreator.Append(item, fs.Position);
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
                // The index is written first, and the stream is closed before the move so the temp
                // file is no longer held open.
                mapCreator.Commit();
                fs?.Dispose();
                if (File.Exists(tempFilePath))
                {
                    FileHelper.MoveFile(tempFilePath, dataFilePath, true);
                }
                else
                {
                    // When there is no temp file, an empty data file is created instead, so a
                    // successful commit always leaves a file at the data path.
                    using (File.Create(dataFilePath))
                    {
                    }
                }
                this.isComitted = true;
            }
            catch (Exception ex)
            {
                // On failure both the temp and the data file are deleted, so no partial output
                // stays at the data path. The writer is marked committed and the exception is
                // rethrown.
                Trace.TraceError(Resources.txt_WriteDataToFilePropertiesErr, dataFilePath, ex);
                FileHelper.DeleteFileSafe(tempFilePath);
                FileHelper.DeleteFileSafe(dataFilePath);
                isComitted = true;
                throw;
            }
        }

        public void Dispose()
        {
            // After Commit, whether it succeeded or failed, there is nothing left to clean up.
            if (isComitted) return;
            fs?.Dispose();
            FileHelper.DeleteFileSafe(tempFilePath);
        }
    }
}
