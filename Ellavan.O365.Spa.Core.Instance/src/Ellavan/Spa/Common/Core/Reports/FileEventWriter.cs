// Written from its callers (122 ChangeSummaryReportTaskManager, 171 BackgroundTaskManager: new
// FileEventWriter<T>(fileDataSetWriter) in the list of IFileEventWriter a report task closes and
// reads): missing from the tree. It belongs beside 141's IFileEventWriter (Ellavan.Spa.Common.Core);
// written here until it stands there.
using Ellavan.Spa.Common.Data;

namespace Ellavan.Spa.Common.Core.Reports
{
    /// <summary>The events file of a data-set writer, as a report task takes it.</summary>
    internal sealed class FileEventWriter<T> : IFileEventWriter
    {
        private readonly IFileDataSetWriter<T> writer;

        public FileEventWriter(IFileDataSetWriter<T> writer)
        {
            this.writer = writer;
        }

        public string GetFileName() => writer.GetFileName();

        public string Close() => writer.Close();
    }
}
