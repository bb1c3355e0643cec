/*
 * Produces the change summary email report as a data collection task. Generate runs the report and
 * turns the outcome into a task result: cancellation yields a result built with true, and any
 * other failure is logged to the health provider and rethrown. The report runs only while the
 * license is neither expired nor unavailable. In that case it logs a warning for a custom email
 * template, builds and then disposes the email report, and records every log level as reported.
 */
using Common.Logging;
using Ellavan.O365.Spa.Core.Logging;
using Ellavan.O365.Spa.Core.Reports.Email;
using Ellavan.O365.Spa.Core.Services;
using Ellavan.O365.SharePoint.Interfaces.ManagementApi;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Health;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Core.License;
using Ellavan.Spa.Common.Core.Reports;
using Ellavan.Spa.Common.Core.Tasks;
using Ellavan.Spa.Common.Data;
using System;
using System.Collections.Generic;
using System.Linq;

internal sealed class ChangeSummaryReportTask
{
    /// <summary>
    /// Holds every LogEventLevel value. GenerateReport passes a fresh copy of this set on each run,
    /// so the shared static set itself is never handed to the health provider.
    /// </summary>
    private static readonly HashSet<LogEventLevel> _initialLogLevels = EnumExtensions.GetValues<LogEventLevel>().ToHashSet();
    private readonly IEnumerable<IFileEventWriter> _eventWriters;
    private readonly ILicenseManager _licenseManager;
    private readonly ChangeSummaryReportParameters _reportParameters;
    private readonly IHealthDataProvider _healthStatusProvider;
    private readonly LogEventFactory _logEventFactory = new LogEventFactory();
    private readonly CancellationToken _cancellationToken;
    private static readonly ILog _log = LogManager.GetCurrentClassLogger();

    public ChangeSummaryReportTask(
        IEnumerable<IFileEventWriter> eventWriters,
        IHealthDataProvider healthStatusProvider,
        ILicenseManager licenseManager,
        ChangeSummaryReportParameters reportParameters,
        CancellationToken cancellationToken)
    {
        if (eventWriters == null) throw new ArgumentNullException(nameof(eventWriters));
        if (healthStatusProvider == null) throw new ArgumentNullException(nameof(healthStatusProvider));
        if (licenseManager == null) throw new ArgumentNullException(nameof(licenseManager));
        if (reportParameters == null) throw new ArgumentNullException(nameof(reportParameters));

        _eventWriters = eventWriters;
        _licenseManager = licenseManager;
        _reportParameters = reportParameters;
        _healthStatusProvider = healthStatusProvider;
        _cancellationToken = cancellationToken;
    }

    public DefaultDataCollectionTaskResult Generate()
    {
        try
        {
            // On success the reported levels are copied into the result's own set, which stays
            // empty when the license check fails.
            var result = new DefaultDataCollectionTaskResult(false);
            var reportedLevels = result.ReportedLogLevels;
            CollectionExtensions.Assign(reportedLevels, GenerateReport());
            return result;
        }
        catch (OperationCanceledException)
        {
            Ellavan.Spa.Common.Core.Logging.LogUtils.LogOperationCanceled(_log);
            return new DefaultDataCollectionTaskResult(true);
        }
        catch (Exception exception)
        {
            HandleUnexpectedError(exception);
            // Rethrowing with a bare throw keeps the original stack trace after the error has been
            // recorded in health data.
            throw;
        }
    }

    private void HandleUnexpectedError(Exception exception)
    {
        Ellavan.O365.Spa.Core.Logging.LogUtils.LogUnexpectedError(_healthStatusProvider, exception);
    }

    private HashSet<LogEventLevel> GenerateReport()
    {
        var logLevels = new HashSet<LogEventLevel>();

        if (ShouldGenerateEmail())
        {
            LogUseCustomEndPointTemplate();

            _cancellationToken.ThrowIfCancellationRequested();

            // Failures while building the email are routed to HandleGenerateEmailError, and the
            // OperationCanceledException type is passed to the helper as well. Reported levels are
            // set after this call.
            ActionHelper.ExecuteNoThrowAction(GenerateEmail, HandleGenerateEmailError, ExceptionHelper.OperationCanceledExceptionType);

            CollectionExtensions.Assign(logLevels,
                _healthStatusProvider.SetReportedLogLevels(new HashSet<LogEventLevel>(_initialLogLevels)));
        }

        return logLevels;
    }

    private bool ShouldGenerateEmail()
    {
        return IsLicenseValid();
    }

    private void LogUseCustomEndPointTemplate()
    {
        var configKey = _reportParameters.Key;
        // ItemId must parse as a GUID. Otherwise Guid.Parse throws a FormatException, which
        // Generate logs as an unexpected error and rethrows.
        var hostConfig = ServiceHelper.GetEndpointConfig(Guid.Parse(configKey.ItemId));
        if (hostConfig.HasCustomTemplate)
        {
            _log.Info($"Report distribution {configKey.ItemId} uses custom email template");
            _healthStatusProvider.LogEvent(_logEventFactory.GetUseCustomEndPointsTemplateWarning(configKey.ItemId));
        }
    }

    private void GenerateEmail()
    {
        var emailReportElement = CreateEmailReportDataBuilder();
        // Only the building of the report is needed here. The returned wrapper is disposed at
        // once, and a null result is skipped.
        emailReportElement?.Dispose();
    }

    private CustomResourceWrapper<IReportDataItem<string, AuditRecord, long>> CreateEmailReportDataBuilder()
    {
        return new EmailReportDataBuilder(_healthStatusProvider, _cancellationToken, _logEventFactory).
            BuildReport(_eventWriters, _reportParameters, false);
    }

    private bool IsLicenseValid()
    {
        // GetLicense is called separately for each check, so the two flags are read from two
        // different calls.
        return !_licenseManager.GetLicense().IsExpired && !_licenseManager.GetLicense().IsUnavailable;
    }

    private void HandleGenerateEmailError(Exception ex)
    {
        ExceptionHelper.LogException(_log, ex,
          "Data Collection task failed with exception");
        _healthStatusProvider.LogEvent(_logEventFactory.GetGenerateRepositoryReportUnexpectedError(ex.Message));
    }
}
