// Missing from the tree; written from its one caller (ClassificationService.InitializeLogging):
// the classification service's trace file, a FileLogWriter in the given logs folder
// (<folder>\Tracing\Ellavan.DataClassification.Service_ApiProtocol.log).
using Ellavan.CommonAPI.Diagnostics;
using Ellavan.CommonAPI.Interfaces;

internal sealed class ApiProtocolLogWriter : FileLogWriter
{
    public ApiProtocolLogWriter(string folderPath, RichTraceLevel richTraceLevel)
        : base(folderPath, richTraceLevel, "ApiProtocol")
    {
    }
}
