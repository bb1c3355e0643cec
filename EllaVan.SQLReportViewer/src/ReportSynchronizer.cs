/*
 * Brings a report on the report server up to date by uploading only what a
 * ReportStructureValidator finds modified, and sends each stage to a BackgroundWorker as status
 * text. The data source check runs first, and only when the provider's settings allow overwriting
 * the data source. The report check runs afterwards whatever happened to the data source. A SOAP
 * failure while uploading the report is traced and rethrown as ReportUploadException.
 */
using System.Diagnostics;
using System.ComponentModel;
using EllaVan.ChangeReporterConfigurator;
using EllaVan.SQLReportViewer;
using EllaVan.SQLReportViewer.Properties;

static class ReportSynchronizer
{
	/// <summary>
	/// Brings the report at the report server up to date: the data source and the report are uploaded only when they were modified
	/// </summary>
	/// <param name="report">Report to synchronize</param>
	/// <param name="provRef">Provider the report belongs to</param>
	/// <param name="sqlrs">Report server client</param>
	/// <param name="workerReport">Worker that receives the progress</param>
	public static void SynchronizeReport(Report report, ProviderReference provRef, ReportServerClient sqlrs, BackgroundWorker workerReport)
	{
		BackgroundWorker worker = workerReport;

		// Every progress call passes 0 as the percentage, so the worker receives status text only.
		// BackgroundWorker.ReportProgress throws InvalidOperationException unless
		// WorkerReportsProgress is set on the worker.
		worker.ReportProgress(0, Resources.Comparing_structures);

		// With OverwriteDataSource false, the && short-circuits, so no validator is built for the
		// data source.
		if (provRef.SQLReportingSettings.OverwriteDataSource 
			&& IsDataSourceModified(report, provRef))
		{
			workerReport.ReportProgress(0, Resources.Updating_datasource);
			UploadDataSource(report, provRef.SQLReportingSettings, sqlrs);
		}

		workerReport.ReportProgress(0, Resources.Force_recreation_rdl);
		
		if (IsReportModified(report, provRef))
		{
			workerReport.ReportProgress(0, string.Format(Resources.Updating_report, report.Name));
			UploadReport_impl(report, provRef, sqlrs);
		}
	}

	static bool IsDataSourceModified(Report report, ProviderReference provRef)
	{
		bool newDataSource = false;
		// Each check creates and disposes its own validator, so one synchronization may build two
		// of them; using disposes the validator even if the check throws.
		using(ReportStructureValidator validator = new ReportStructureValidator(provRef))
		{
			newDataSource = validator.IsDataSourceModified(report);
		}
		return newDataSource;
	}

	static void UploadDataSource(Report report, SQLReportingSettings conn, ReportServerClient sqlrs)
	{
		sqlrs.UploadDataSource(conn, report);			
	}

	static bool IsReportModified(Report report, ProviderReference provRef)
	{
		bool reportModified = false;
		using (ReportStructureValidator validator = new ReportStructureValidator(provRef))
		{
			reportModified = validator.IsReportModified(report);
		}
		return reportModified;
	}

	static void UploadReport_impl(Report report, ProviderReference provRef, ReportServerClient sqlrs)
	{
		try
		{
			// The report is uploaded before SetReportDataSource, so the data source is bound to
			// the copy that was just placed on the server.
			sqlrs.UploadReport(provRef.ProviderLicInfo, report);
			sqlrs.SetReportDataSource(report);
		}
		catch (System.Web.Services.Protocols.SoapException sex)
		{
			// The trace keeps the full exception text, while the rethrown exception carries its
			// message and keeps it as the inner exception; exceptions that are not SoapException
			// pass through unwrapped.
			Trace.TraceError("Failed to update report " + report.Name + " at " + report.SourcePath + "\r\n------\r\n"  + sex);
			throw new ReportUploadException(sex.Message, sex);
		}
	}
}
