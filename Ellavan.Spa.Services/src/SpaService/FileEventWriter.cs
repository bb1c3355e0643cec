// Written from its caller (BackgroundTaskManager: new FileEventWriter<T>(fileDataSetWriter) in the
// IFileEventWriter list its report task closes and reads). The same class stands internal in
// Ellavan.O365.Spa.Core.Instance/src/Ellavan/Spa/Common/Core/Reports/FileEventWriter.cs (it belongs beside 141's IFileEventWriter); this
// assembly does not reference 122, so it holds its own copy until the one class stands in 141.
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
