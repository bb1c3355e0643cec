// Missing from the tree: the UAVR agent service that ServiceLauncher.Main runs, written from what
// this part uses (SessionManager, AppLoggers) and what the server calls (IUAVRRemoteAgent through
// ClntUAVRAgent, 175). The WCF endpoint comes from Ellavan.UAVR.Agent.exe.config.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceProcess;
using Ellavan.UAVR.Agent.Interfaces;
using Ellavan.UAVR.Configuration;
using UAVR.Common;

/// <summary>
/// Serves the recorded sessions kept under the sessions folder (app setting SessionStoragePath),
/// one subfolder a session: its files and its description file.
/// </summary>
[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
internal sealed class Service : ServiceBase, IUAVRRemoteAgent
{
    private ServiceHost _host;
    private AgentConfiguration _configuration;

    public Service()
    {
        ServiceName = "UAVRAgent";
    }

    internal static string SessionStoragePath =>
        ConfigurationManager.AppSettings["SessionStoragePath"] ??
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Ellavan", "UAVR Agent", "Sessions");

    protected override void OnStart(string[] args)
    {
        Directory.CreateDirectory(SessionStoragePath);
        _host = new ServiceHost(this);
        _host.Open();
        AppLoggers.AuditLogger.Warning($"Agent started; sessions in \"{SessionStoragePath}\"");
    }

    protected override void OnStop()
    {
        _host?.Close();
        AppLoggers.AuditLogger.Warning("Agent stopped");
    }

    private static SessionManager LoadSession(string sessionName)
    {
        var manager = new SessionManager();
        var folder = Path.Combine(SessionStoragePath, sessionName);
        if (Directory.Exists(folder))
            foreach (var file in Directory.GetFiles(folder))
                manager.LoadFile(file);
        return manager;
    }

    public Version Version => typeof(Service).Assembly.GetName().Version;

    public byte[] GetConfigurationHash() => _configuration?.Hash;

    public void UpdateConfiguration(AgentConfiguration value) => _configuration = value;

    public IEnumerable<string> GetSessionList() =>
        Directory.GetDirectories(SessionStoragePath).Select(Path.GetFileName).ToArray();

    public SessionInfo GetSessionInfo(string sessionName) => LoadSession(sessionName).GetSessionInfo();

    public IEnumerable<string> GetSessionFileList(string sessionName) => LoadSession(sessionName).GetTempFiles().ToArray();

    public SessionFileInfo GetSessionFileInfo(string sessionName, string fileName) => LoadSession(sessionName).GetFileInfo(fileName);

    public int ReadSessionFile(string sessionName, string fileName, long offset, int count, out byte[] bytes) =>
        LoadSession(sessionName).ReadFileChunk(fileName, offset, count, out bytes);

    public bool DeleteSession(string sessionName)
    {
        var folder = Path.Combine(SessionStoragePath, sessionName);
        if (!Directory.Exists(folder))
            return false;
        LoadSession(sessionName).Cleanup();
        Directory.Delete(folder);
        return true;
    }
}
