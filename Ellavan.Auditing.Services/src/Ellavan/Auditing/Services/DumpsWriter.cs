/*
 * Writes a sequence of items as one dump file whose path is derived from the dump time. Items are
 * serialized into a temporary file in the target directory, which is moved onto the final path
 * only after every item has been written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Ellavan.Common.Services.IO;

namespace Ellavan.Auditing.Services
{
    public class DumpsWriter<T>
    {
        private readonly ISerializer<T> serializer;
        private readonly ITimeFileManager dumpFilePathCreator;

        public DumpsWriter(ISerializer<T> serializer, ITimeFileManager dumpFilePathCreator)
        {
            this.serializer = serializer;
            this.dumpFilePathCreator = dumpFilePathCreator;
        }

        public void WriteItems(IEnumerable<T> items, DateTime dumpTime)
        {
            string path = dumpFilePathCreator.CreateFilePath(dumpTime);
            System.Diagnostics.Trace.TraceInformation("Writing dump " + (path ?? string.Empty) + ".");

            string directoryName = System.IO.Path.GetDirectoryName(path);
            if (!Directory.Exists(directoryName))
                Directory.CreateDirectory(directoryName);

            // The temporary file lives in the same directory as the target, so the final move
            // stays inside that directory.
            var temporaryName = FileHelper.CreateTempFileName(directoryName);

            try
            {
                using (FileStream file = File.OpenWrite(temporaryName))
                {
                    foreach (T item in items)
                        serializer.Serialize(file, item);
                }

                FileHelper.MoveFile(temporaryName, path, true);
                System.Diagnostics.Trace.TraceInformation("The dump " + (path ?? string.Empty) + " is written.");
            }
            catch (Exception)
            {
                // On any failure, including one from the move, the temporary file is removed and
                // the original exception is rethrown to the caller.
                FileHelper.DeleteFileSafe(temporaryName);
                throw;
            }
        }
    }
}
