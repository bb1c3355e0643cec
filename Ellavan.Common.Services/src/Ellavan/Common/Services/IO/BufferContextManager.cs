using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;

namespace Ellavan.Common.Services.IO
{
    public class BufferContextManager
    {
        private string _bufferFileName;

        /// <summary>
        /// The class that allows you to operate with context files
        /// </summary>
        /// <param name="bufferFileName">Path to bufer file for context searching</param>
        public BufferContextManager(string bufferFileName)
        {
            _bufferFileName = bufferFileName;
        }

        /// <summary>
        /// Removes all context files near buffer file. Use for cleaning and prevents filling of HDD
        /// </summary>
        public void RemoveNearbyContexts()
        {
            // Each match is deleted without checking whether a live context is still using it.
            foreach (string context in GetNearbyContexts())
            {
                string filePath = context;
                Trace.TraceInformation("Delete inactive context file {0}", filePath);
                FileHelper.DeleteFileSafe(filePath);
            }
        }

        /// <summary>
        /// Gets list of contexts files near sourceFileName
        /// </summary>
        public Collection<string> GetNearbyContexts()
        {
            string fileName = Path.GetFileNameWithoutExtension(_bufferFileName);
            var contexts = new Collection<string>();
            // For buffer "data.bin" the pattern is "data.*.ctx", which matches "data.reader1.ctx".
            // The extension is stripped, so buffers in one folder that share a base name share
            // their context files.
            string searchPattern = String.Format("{0}.*.{1}", fileName, BufferContextFileInfo.Extension);
            // This throws if the buffer's directory doesn't exist.
            string[] files = Directory.GetFiles(Path.GetDirectoryName(_bufferFileName), searchPattern);

            foreach (string file in files)
                contexts.Add(file);

            return contexts;
        }
    }
}
