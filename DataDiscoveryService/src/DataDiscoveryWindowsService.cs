/*
 * Runs several data discovery services inside one Windows service. The constructor builds one
 * DataDiscoveryService per service set, plus a composite log writer over every set's own log
 * writer. OnStart starts each service on its own thread. OnStop stops the services one after
 * another. If any service thread throws, the whole Windows service is stopped.
 */
using Ellavan.CommonAPI.Diagnostics;
using Ellavan.CommonAPI.Interfaces;
using Ellavan.DDC.Diagnostic;
using Ellavan.DataClassification.Core;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.ServiceProcess;
using System.Threading;

internal sealed class DataDiscoveryWindowsService : ServiceBase
{
    private IEnumerable<DataDiscoveryService> services;
    private CompositeFileLogWriter logWriter;
    private IContainer components;

    public DataDiscoveryWindowsService(IEnumerable<DataClassificationServices> serviceSets)
    {
        // ToList materializes the query once, so the instances started in StartServices are the
        // same ones stopped later. A deferred select would build new services each time it was
        // enumerated.
        SetServices((from set in serviceSets
            select new DataDiscoveryService(set.GetDiscoveryConfigurationReader(), set.GetDiscoveryCoreSettingsReader(), set.GetSubscription(), set.GetSupportedPlanItemTypes(), set.GetVersionReader(), set.GetVersionWriter(), set.GetLogWriter(), set.GetDiscoveryConfiguration(), set.GetEventsObserver(), set.GetSettingsEventsObserver())).ToList());
        SetLogWriter(new CompositeFileLogWriter(LogWriterBase.DefaultRichTraceLevel, from set in serviceSets select set.GetLogWriter()));
        InitializeComponent();
    }

    private IEnumerable<DataDiscoveryService> GetServices()
    {
        return services;
    }

    private void SetServices(IEnumerable<DataDiscoveryService> value)
    {
        services = value;
    }

    private CompositeFileLogWriter GetCompositeLogWriter()
    {
        return logWriter;
    }

    private void SetLogWriter(CompositeFileLogWriter value)
    {
        logWriter = value;
    }

    protected override void OnStart(string[] args)
    {
        // Asks the service control manager for 30 more seconds to start. StartServices only
        // launches threads, so it returns without waiting for the services to finish starting.
        RequestAdditionalTime(30000);
        StartServices();
    }

    protected override void OnStop()
    {
        // Asks for 300000 ms (five minutes) because each service's Stop runs in turn on this
        // thread.
        RequestAdditionalTime(300000);
        try
        {
            GetCompositeLogWriter().TraceInformation(KeyResolver.cm(121369508), ServiceName);
            StopServices();
            GetCompositeLogWriter().TraceInformation(KeyResolver.cm(121369473), ServiceName);
            new EventLogger(new NullLogWriter()).LogServiceStopped();
        }
        catch (Exception exception)
        {
            // Errors while stopping are logged and not rethrown. In that case the service-stopped
            // event entry is not written.
            GetCompositeLogWriter().TraceError(KeyResolver.cm(121369578) + exception);
        }
    }

    private void StopAllServices()
    {
        foreach (DataDiscoveryService item in GetServices())
        {
            item.Stop();
        }
    }

    public void StartServices()
    {
        GetCompositeLogWriter().TraceInformation(KeyResolver.cm(121369362), ServiceName);
        List<Thread> threads = new List<Thread>();
        foreach (DataDiscoveryService item in GetServices())
        {
            // These are foreground threads, because new Thread defaults IsBackground to false, so
            // a blocking Start does not hold up OnStart.
            Thread thread = new Thread(RunService);
            thread.Start(item);
            threads.Add(thread);
        }

        new EventLogger(new NullLogWriter()).LogServiceStart();
        GetCompositeLogWriter().TraceInformation(KeyResolver.cm(121369359), ServiceName);
    }

    private void RunService(object state)
    {
        try
        {
            (state as DataDiscoveryService).Start();
        }
        catch (Exception exception)
        {
            GetCompositeLogWriter().TraceError(KeyResolver.cm(121369424) + exception);
            // Calls ServiceBase.Stop, which runs OnStop and so stops every service, including
            // those that started successfully.
            Stop();
        }
    }

    private void StopServices()
    {
        StopAllServices();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }

        base.Dispose(disposing);
    }

    /// <summary>
    /// With AutoLog false, ServiceBase writes no automatic start or stop event entries.
    /// </summary>
    private void InitializeComponent()
    {
        AutoLog = false;
        ServiceName = KeyResolver.cm(121369144);
    }
}
