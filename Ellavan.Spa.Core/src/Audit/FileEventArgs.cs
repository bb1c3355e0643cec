// Written from its caller (171 DefaultDataCollectionTask, which queues the file for the audit archive):
// a file a report builder produced.
using System;

namespace Ellavan.Spa.Core.Reports
{
    public class FileEventArgs : EventArgs
    {
        public FileEventArgs(string fileName)
        {
            FileName = fileName;
        }

        public string FileName { get; }
    }
}
