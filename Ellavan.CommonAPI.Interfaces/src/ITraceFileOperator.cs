/*
 * Declares opening a trace file as a FileStream with the given access-control security applied.
 */
using System.IO;
using System.Security.AccessControl;

namespace Ellavan.CommonAPI.Interfaces
{
    public interface ITraceFileOperator
    {
        System.IO.FileStream OpenTraceFile(string traceFile, System.Security.AccessControl.FileSecurity fileSec);
    }
}
