// Written from their callers (172 TaskService: the change summary of each host item, read from the
// report folder of the repository that its instance service fills with the audit events it wrote,
// 171 ServiceHostProxy's event writer) and modelled on the SharePoint Online twins (120
// ReportDataManager, EmailReportDataBuilder.GetReport, EmailChangeItemsFactory). The on-premises
// audit event carries only its site collection and time here (Ellavan.SharePoint.Audit.Services.
// Interfaces.Event), so the e-mail's activity records hold those.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Ellavan.AuditCore;
using Ellavan.Common.AuditCore.AuditArchive;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.AuditArchive;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Core.Reports;
using Ellavan.Spa.Common.Core.Tasks;
using Ellavan.Spa.Common.Data;
using ActivityRecord = Ellavan.Spa.Common.Core.AuditArchive.Models.ActivityRecord;

namespace Ellavan.Spa.Core.Reports
{
    /// <summary>The audit events of one report, by data set.</summary>
    public interface IReportData<TKey, TPosition> : IReportDataItem<TKey, Event, TPosition>
    {
    }

    /// <summary>
    /// The report of one host item at its report time: the folder report_yyyy-MM-dd_HHmmss_fff (UTC, as AuditDataManager.CreateReport names it) under its data path.
    /// An instance builds the report (RepositoryReportBuilder.Build.cs).
    /// </summary>
    public partial class RepositoryReportBuilder
    {
        private static readonly FileSystemObjectNameGenerator.FileParameters ReportFileParameters =
            new FileSystemObjectNameGenerator.FileParameters { Prefix = "report_", Extension = ".xml" };

        private static readonly FileSystemObjectNameGenerator.Parameters ReportFolderParameters =
            new FileSystemObjectNameGenerator.Parameters { Prefix = "report_" };

        /// <summary>With autoDelete the report folder is deleted when the wrapper is disposed; a failure is only logged.</summary>
        public static CustomResourceWrapper<IReportData<string, long>> GetReport(ChangeSummaryReportParameters parameters,
            IDataSetWriter<LogEventInfo> logWriter, IDeleteRepoTempLogEventFactory logEventFactory, bool autoDelete)
        {
            if (parameters == null)
                throw new ArgumentNullException(nameof(parameters));
            var generator = new FileSystemObjectNameGenerator { DateTimeFormat = "yyyy-MM-dd_HHmmss_fff" };
            var folder = Path.Combine(parameters.DataPath, generator.GetFolderName(ReportFolderParameters, parameters.ReportTime.ToUniversalTime()));
            var report = new ReportData(folder, generator);
            if (!autoDelete)
                return new CustomResourceWrapper<IReportData<string, long>>(report, Utils.NoDisposeStrategy);
            return new CustomResourceWrapper<IReportData<string, long>>(report, (r, disposing) =>
            {
                if (disposing)
                    ReportUtils.DeleteReportNoThrow(() => ((ReportData)r).Delete(), logWriter, logEventFactory);
            });
        }

        private sealed class ReportData : DirectoryReportDataItemHolder<Event>, IReportData<string, long>
        {
            public ReportData(string folder, FileSystemObjectNameGenerator generator)
                : base(folder, ReportFileParameters, generator, new DataSetAccessorFactory(new Version(1, 0), new UTF8Encoding(false)))
            {
            }
        }
    }
}

namespace Ellavan.Spa.Core.Reports.Email
{
    /// <summary>The activity-record nodes of a report's events, for the change summary e-mail; built lazily on enumeration.</summary>
    public class EmailChangeItemsFactory<TKey, TPosition> : Ellavan.Common.Sit.CreationPolicy.ICreationPolicy<IEnumerable<IACNode>>
    {
        private readonly IReportDataItem<TKey, Event, TPosition> source;
        private readonly Guid auditSystem;
        private readonly IManagedObject managedObject;
        private readonly string itemValue;
        private readonly IDataSetWriter<LogEventInfo> logWriter;
        private readonly CultureInfo culture;
        private readonly IDataSetReaderLogEventFactory logEventFactory;

        public EmailChangeItemsFactory(IReportDataItem<TKey, Event, TPosition> source, Guid auditSystem, IManagedObject managedObject,
            string itemValue, IDataSetWriter<LogEventInfo> logWriter, CultureInfo culture, IDataSetReaderLogEventFactory logEventFactory)
        {
            this.source = source;
            this.auditSystem = auditSystem;
            this.managedObject = managedObject;
            this.itemValue = itemValue;
            this.logWriter = logWriter;
            this.culture = culture;
            this.logEventFactory = logEventFactory;
        }

        public IEnumerable<IACNode> Create()
        {
            var accessors = source.GetItems().Select(i => Utils.SafeCast<IDataSetAccessor<Event>>(i.DataSetAccessor));
            var records = new DataSetCustomReader(logEventFactory).GetRecords(accessors, logWriter);
            var builder = new RecordNodeBuilder(new NodeFactory()) { ProductId = ProductInfo.Get().SubProductCode };
            return records.Select(e => builder.Build(ToActivityRecord(e)));
        }

        private ActivityRecord ToActivityRecord(Event e)
        {
            return new ActivityRecord(auditSystem, managedObject, 0, e.Occurred)
            {
                AuditItemValue = itemValue,
                Where = e.SiteId.ToString("B", culture)
            };
        }
    }
}
