/*
 * Hosts the classification API as a long-running process. RunService first sets up a log writer
 * and an unhandled-exception handler. It then starts a background job scheduler that records a run
 * timestamp, starts the API service and blocks forever. Exceptions escaping setup are traced and
 * rethrown, and the scheduler is disposed only if Serve exits, which its endless loop allows only
 * through an exception.
 */
using System;
using System.Diagnostics;
using Ellavan.DataClassification.Common;
using Ellavan.DDC.TransportApi;
using Ellavan.AuditCore;
using Ellavan.CommonAPI.Diagnostics;
using Ellavan.CommonAPI.Interfaces;
using Ellavan.CommonAPI.Common;

internal sealed class ClassificationService : IDisposable
{
    private ILogWriter _logWriter;

    public void RunService(string[] args)
    {
        try
        {
            InitializeLogging();
            ServeApi(args);
        }
        catch (Exception exception)
        {
            string message = exception.ToString();
            Trace.TraceError(message);
            // Rethrowing keeps the original stack trace while still letting the caller see the
            // failure after it is traced.
            throw;
        }
    }

    private ILogWriter GetLogWriter()
    {
        return _logWriter;
    }

    private void SetLogWriter(ILogWriter logWriter)
    {
        _logWriter = logWriter;
    }

    private void ServeApi(string[] args)
    {
        // The scheduler starts its thread in its constructor, so the timestamp job runs at once
        // and then every minute while serving.
        var timer = new JobScheduler(new RunTimestampRecorder(ConfigServerFactory.GetInstance()));

        try
        {
            Serve();
        }
        finally
        {
            // Dispose only sets a stop flag; the scheduler thread exits after its current sleep
            // ends.
            timer.Dispose();
        }
    }

    private void Serve()
    {
        new IxdevoClassificationApiService(GetLogWriter()).Start();

        // Stay in the infinite loop to host background service
        while (true)
        {
            // The loop never exits normally, so this thread never returns while the process runs.
            System.Threading.Thread.Sleep(1000);
        }
    }

    private void InitializeLogging()
    {
        SetLogWriter(new ApiProtocolLogWriter(ProductDataPathAccessor.ProductLogsPath, LogWriterBase.DefaultRichTraceLevel));

        // The handler is attached after the log writer is set because it writes through
        // GetLogWriter.
        AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
    }

    private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
        var ex = (Exception)e.ExceptionObject;
        // The handler only logs two error lines; it does not change whether the process
        // terminates.
        GetLogWriter().TraceError("Unhandled Exception in Product domain: " + ex);
        GetLogWriter().TraceError("Unhandled Exception IsTerminating: " + e.IsTerminating);
    }

    public void Dispose()
    {
    }
}
