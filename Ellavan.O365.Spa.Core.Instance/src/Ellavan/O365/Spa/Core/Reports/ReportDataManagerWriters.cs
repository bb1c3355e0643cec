// Written from its caller (AuditRecordWriterFactory: new ReportDataManager(folder)
// .CreateAuditRecordWriter(DateTime.Now)), missing from 120's ReportDataManager. It does what that
// class's own unused private CreateFileWriter<T> does with its unreported-events file parameters
// (".gz" directly under the repository folder, named from the UTC time), so the file written is one
// that GetUnreportedEventsFile later finds and the report picks up.
using System;
using System.IO;
using System.Text;
using Ellavan.O365.SharePoint.Interfaces.ManagementApi;
using Ellavan.Spa.Common.Data;

namespace Ellavan.O365.Spa.Core.Reports
{
    internal static class ReportDataManagerWriters
    {
        public static IFileDataSetWriter<AuditRecord> CreateAuditRecordWriter(this ReportDataManager manager, DateTime time)
        {
            var generator = new FileSystemObjectNameGenerator { DateTimeFormat = "yyyy-MM-dd_HHmmss" };
            var parameters = new FileSystemObjectNameGenerator.FileParameters { Extension = ".gz" };
            var fileName = Path.Combine(manager.RepositoryFolder, generator.GetFileName(parameters, time.ToUniversalTime()));
            return new DataSetAccessorFactory(new Version(1, 0), new UTF8Encoding(false))
                .GetDataSet<AuditRecord>(fileName, false).CreateFile();
        }
    }
}
