/*
 * Periodically writes the current UTC time as a "Timestamp" attribute on a config server's
 * configuration node. RunTimestampRecorder fetches that node once at construction, and each
 * Execute sets the attribute on the cached node and stores it in add-and-modify mode. JobScheduler
 * runs any IScheduledJob on its own background thread, once immediately and then every 60 seconds,
 * until Dispose sets a stop flag. An exception from the job is traced and ends the loop for good.
 */
using Ellavan.AuditCore;
using Ellavan.CommonAPI.Common;
using System;
using System.Diagnostics;
using System.Threading;

public interface IScheduledJob
{
    void Execute();
}

internal sealed class RunTimestampRecorder : IScheduledJob
{
    static readonly string config_sections_path = PathNodeAssistant.path1(Ellavan.CommonAPI.Common.TypeNodes.configuration);
    private readonly IConfigServer _configServer;
    readonly IACNode _configurationNode;

    public RunTimestampRecorder(IConfigServer configServer)
    {
        _configServer = configServer;
        // The node is read once here; every later Execute updates and stores this same instance.
        _configurationNode = GetConfigurationNode();
    }

    public void Execute()
    {
        RefreshConfigurationNode(_configurationNode, DateTime.Now);
        SaveConfigurationNode();
    }

    private IACNode GetConfigurationNode()
    {
        return _configServer.RetrieveByPath(config_sections_path);
    }

    private void RefreshConfigurationNode(IACNode node, DateTime time)
    {
        // The local time is converted to UTC before being formatted in the ISO basic form.
        string value = IsoDateTimeParser.ToString(time.ToUniversalTime(), IsoDateTimeParser.IsoFormatType.Basic);
        node.SetAttribute("Timestamp", value);
    }


    private void SaveConfigurationNode()
    {
        _configServer.Store(_configurationNode, EnumStoreMode.AddAndModify);
    }
}

public sealed class JobScheduler : IDisposable
{
    private readonly IScheduledJob _monitorTimer;
    /// <summary>
    /// Volatile so the background thread reads the value Dispose writes from another thread.
    /// </summary>
    private volatile bool _isStopping;

    public JobScheduler(IScheduledJob monitorTimer)
    {
        _monitorTimer = monitorTimer;

        // A background thread does not keep the process alive on its own.
        var t = new Thread(Run) { IsBackground = true };
        t.Start();
    }

    public void Dispose()
    {
        _isStopping = true;
    }

    private void RefreshConfig()
    {
        _monitorTimer.Execute();
    }

    private void Run()
    {
        try
        {
            while (!_isStopping)
            {
                RefreshConfig();
                // The stop flag is checked only after each sleep, so the thread can linger up to
                // 60 seconds after Dispose.
                Thread.Sleep(60 * 1000);
            }
        }
        catch (Exception ex)
        {
            // After any exception the thread ends and no further refreshes run.
            Trace.TraceError("Exception: {0}", ex);
        }
    }
}
