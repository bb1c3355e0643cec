/*
 * Runs a report worker process and serves report requests. ServiceHost sets up tracing and an
 * unhandled-exception logger, then starts a ReportWorkerService inside an inter-process watchdog
 * and keeps the thread alive. RequestProcessor registers itself under a service name, starts the
 * report service, and builds a dispatcher that routes each incoming node request to report command
 * handlers. Stop sets a flag that WaitUntilStopped polls. CommandMapper turns a command's
 * SubscriptionId, From and To parameters into a timed record, SubscriptionDataReader returns fixed
 * subscription answers, and ActionEventLogger passes error text to a delegate.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Ellavan.AuditCore;
using Ellavan.AuditCore.Services;
using Ellavan.Common.Messaging;
using Ellavan.Common.Services.Threading;
using EllaVan.ChangeReporterConfigurator;
using EllaVan.CommonHelper;
using EllaVan.CommonHelper.Tracing;
using EllaVan.CommonReports;
using EllaVan.SQLReportViewer;

internal sealed class RequestProcessor :
    IRequestProcessor,
    IDisposable
{
    private TransportMessageDispatcher dispatcher;
    private IDisposable registration;

    private bool stopped;

    private readonly IReportService reportService = new ReportService();

    private IReportService Reports
    {
        get { return reportService; }
    }

    private void StartReports()
    {
        Reports.Start();
    }
    private void StopReports()
    {
        Reports.Stop();
    }

    public void StartListening()
    {
        try
        {
            stopped = false;
            // Registration runs first and the dispatcher is built last, so a throw at any step
            // lands in the catch below.
            registration = CServiceManager.RegisterACService(this, "<service-name>");
            string s = "Waiting for requests...";
            Trace.TraceInformation(s);
            StartReports();
            dispatcher = new TransportMessageDispatcher(new ReportCommandHandlerFactory(Reports), new DispatchOptions());
        }
        catch (Exception e)
        {
            Trace.TraceError("Service registration error: " + e.ToString());
            // After a failed start this sets the stop flag and stops the report service, so
            // WaitUntilStopped returns instead of waiting forever.
            Stop();
        }
    }



    public IACNode ProcessRequest(IACNode request)
    {
        try
        {
            string msg = "Incoming request:" + request.ToStringPresentation(true);
            Trace.TraceInformation(msg);
            IACNode result = dispatcher.DispatchRequest(request);
            return result;
        }
        catch (Exception e)
        {
            string s = e.ToString();
            Trace.TraceError(s);
            // Исключение будет перехвачено и вернется пользователю посредством фреймворка
            throw;
        }
    }

    public void WaitUntilStopped()
    {
        // The flag is checked once a second, so a Stop call can take up to about a second to be
        // noticed.
        while (!stopped)
            Thread.Sleep(1000);
    }

    public void Stop()
    {
        stopped = true;
        StopReports();
    }

    public void Dispose()
    {
        (registration).Dispose();
        // Stop runs after the registration is released and sets the flag that lets a waiting
        // WaitUntilStopped return.
        Stop();
    }
}

internal sealed class SubscriptionDataReader : ISubscriptionDataReader
{
    public SubscriptionDateTimeInterval ReadDataInterval(SubscriptionModel sub)
    {
        var res = new SubscriptionDateTimeInterval();
        // The subscription's stored range is copied unchanged, with no shifting or clamping.
        res.From = sub.DateTimeRange.From;
        res.To = sub.DateTimeRange.To;
        return res;
    }

    public bool RunLosted(SubscriptionModel sub)
    {
        // Always true, and Enabled below is also always true, so every subscription counts as
        // enabled and missed runs are taken.
        return true;
    }

    public bool Enabled(SubscriptionModel sub)
    {
        return true;
    }

    public void Update(SubscriptionsRoot subscriptions, SubscriptionModel sub, DateTime nextDate)
    {
    }

    public bool SendErrorsByEmail
    {
        get { return false; }
    }
}

internal sealed class CommandMapper
{
    public TimedRecord Map(Command message)
    {
        var res = new TimedRecord();
        // The Guid constructor throws FormatException when the SubscriptionId text is not a valid
        // Guid.
        res.SetRecordId(new Guid(GetParameter(message, "SubscriptionId")));
        res.SetValidFrom(GetDateParameter(message, "From"));
        res.SetValidUntil(GetDateParameter(message, "To"));
        return res;
    }

    private string GetParameter(Command message, string paramName)
    {
        // Names match without regard to case and the first match wins. A parameter that is missing
        // or has a null value raises ArgumentException.
        object val = ((IEnumerable<CommandParameter>)message.Parameters).FirstOrDefault(p => p.Name.ToString().Equals(paramName, StringComparison.OrdinalIgnoreCase))?.Value;
        if (val == null)
            throw new ArgumentException("Invalid message parameter '" + message.Name + "." + paramName + "': ");

        return val.ToString();
    }

    private DateTime GetDateParameter(Command message, string paramName)
    {
        // ToLocalTime leaves a value whose Kind is Local as it is. Any other value is treated as
        // UTC and shifted to the machine's local time.
        return IsoDateTimeParser.Parse(GetParameter(message, paramName).ToString()).ToLocalTime();
    }
}

internal sealed class ActionEventLogger : IEventLogger
{
    private Action<string, Exception> errorLogger;

    public ActionEventLogger(Action<string, Exception> errorLogger)
    {
        SetErrorLogger(errorLogger);
    }
    private Action<string, Exception> ErrorLogger
    {
        get { return errorLogger; }
    }
    private void SetErrorLogger(Action<string, Exception> value)
    {
        errorLogger = value;
    }



    public void LogStart()
    {
    }

    public void LogEnd()
    {
    }

    public void LogError(string message)
    {
        // Errors go to the delegate with a null exception. LogStart and LogEnd record nothing.
        ErrorLogger(message, null);
    }

    public void LogError(string format, params object[] args)
    {
        // string.Format throws FormatException when the format refers to more arguments than were
        // passed.
        ErrorLogger(string.Format(format, args), null);
    }
}

internal sealed class ServiceHost : IDisposable
{
	/// <summary>
	/// Главная точка входа
	/// </summary>
	/// <param name="args"></param>
	public void Run(string[] args)
	{
		try
		{
			// Tracing and the handler are set up before the worker starts, so errors during
			// startup are traced.
			InitializeProcess();
			RunWithWatchdog(args);
		}
        catch (Exception e)
        {
            string s = e.ToString();
            // Исключение будет перехвачено и залогировано службой
            Trace.TraceError(s);

            throw;
        }
	}

	/// <summary>
	/// Настройки автономной работы или запуска службы
	/// </summary>
	/// <param name="args"></param>
	private void RunWithWatchdog(string[] args)
	{
        // The watchdog lives only for this block. RunWorker never returns normally, so the
        // watchdog is disposed only when an exception escapes.
        using (var watcher = new InterProcessWatchdog(new NotificationSenderStatus(ConfigServerFactory.GetInstance())))
		{
			// Запуск службы в процессе
			RunWorker();
		}
	}
	
	/// <summary>
	/// Настройки службы
	/// </summary>
	/// <returns></returns>
	internal bool IsRunServiceMode(string[] args)
	{
        // Only an exact, case-sensitive "/runservice" as the first argument counts.
        return args.Length > 0 && args[0] == "/runservice";
	}
	
    private void OnRunService()
    {
    }
	
	private void RunWorker()
	{
		var worker = new ReportWorkerService();
		worker.Start();
		// This loop keeps the process alive; it is left only when an exception is thrown.
		while (true)
		{
			Thread.Sleep(1000);
		}
	}
	
	/// <summary>
    /// Вызвать при запуске процесса
	/// </summary>
	private void InitializeProcess()
	{
		PELVEVOTraceHelper.InitTracing((string)null);
		// Установка ексепшен хэндлера для необработанных исключений
        AppDomain.CurrentDomain.UnhandledException += (sender, args) =>
        {
            var e = (Exception)args.ExceptionObject;
            // The handler only logs the exception. Whether the process then ends is shown by the
            // IsTerminating value logged next.
            Trace.TraceError("UnhandledException: " + e.ToString());
            Trace.TraceError("IsTerminating: " + args.IsTerminating.ToString());
        };
	}

	/// <summary>
	/// Вызвать при закрытии процесса
	/// </summary>
	public void Dispose()
	{
	}
}
