/*
 * Console entry point that turns command-line arguments into shim data, opens a per-plan trace
 * log, starts a watcher and then keeps a registration with a shim listener alive until told to
 * stop. Main calls TryParseArguments, InitializeLogging and RunShim in that order. RunShim hands
 * the listener a uniquely named global event plus the process id, then polls every five seconds
 * until a stop event fires or CheckState reports false. Remoting failures are written to the event
 * log and the collection status is set to Error. Event handles are closed and the listener channel
 * is unregistered on every exit path.
 */
#define TRACE
using Ellavan.Common.Logger;
using Ellavan.Common.Logger.Client;
using Ellavan.Common.Logger.ObjectModel;
using Ellavan.Common.Logger.ObjectModel.HeaderFormatting;
using Ellavan.WSA.HostLibrary;
using SCMLib;
using SCMLib.DcsShim;
using SCMLib.Impl;
using SCMLib.LogManagement;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Runtime.Remoting;
using System.Text;
using System.Threading;

#nullable disable
internal sealed class ShimLauncher
{
  internal static void Main(string[] args)
  {
    // Registered first, so unhandled exceptions on other threads, such as the watcher's, are still
    // traced.
    AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(ShimLauncher.OnUnhandledException);
    SCMLib.Watcher watcher = null;
    try
    {
      // A missing mp_id makes this return false, and Main exits without logging anything; an
      // unknown argument throws, and the catch below traces it.
      if (!ShimLauncher.TryParseArguments(args, out DcsShimData shimData))
        return;
      DataType dataType = shimData.DataType;
      bool IsCheckDataCollection;
      // Event and Event2 both select the event log settings and name prefix; only State uses the
      // state ones.
      switch (dataType)
      {
        case DataType.Event2:
        case DataType.Event:
          IsCheckDataCollection = true;
          break;
        default:
          IsCheckDataCollection = false;
          break;
      }
      ShimLauncher.InitializeLogging(shimData.MpId, IsCheckDataCollection);
      Tracer.Init(25U);
      Tracer.TraceFormatInfo("Program::Main args = {0}", string.Join(" ", args));
      Tracer.TraceInfo("Shim data: " + shimData.ToString());
      (watcher = new SCMLib.Watcher()).Start();
      Tracer.TraceFormatInfo("SCM_Shim signal handler was registered successfully.", Array.Empty<object>());
      ShimLauncher.RunShim(shimData);
    }
    catch (Exception ex)
    {
      Tracer.TraceFormatInfo("Error:{0}.", ex);
    }
    finally
    {
      // The watcher is null if anything failed before it was created, so the Stop call is guarded.
      if (watcher != null && watcher.IsAlive)
      {
        watcher.Stop();
        System.Diagnostics.Trace.TraceInformation("Watcher stopped.");
      }
    }
  }

  private static void RunShim(DcsShimData shimData)
  {
    EventWaitHandle stopEvent = null;
    DcsShimListenerClient shimListenerClient = null;
    EventWaitHandle selfStopEvent = null;
    try
    {
      try
      {
        // If no shared stop event is available, a private event is used that no shown code sets,
        // so the loop can then end only through CheckState.
        stopEvent = (EventWaitHandle) DataCollectionStatusUpdater.ReadStopEvent();
        if (stopEvent == null)
        {
          Tracer.TraceFormatInfo("Listening self stop event.", Array.Empty<object>());
          stopEvent = (EventWaitHandle) new ManualResetEvent(false);
        }
        // The GUID makes the name unique per run, and the Global\ prefix places it in the
        // machine-wide namespace so the listener can open it by name.
        string name = string.Format((IFormatProvider) CultureInfo.InvariantCulture, "Global\\SCM_Shim_Event_{0}", Guid.NewGuid().ToString());
        selfStopEvent = new EventWaitHandle(false, EventResetMode.ManualReset, name);
        shimListenerClient = DcsShimListenerClient.Instance;
        // The Process object is disposed as soon as its Id has been read; only the integer is
        // kept.
        Process currentProcess = Process.GetCurrentProcess();
        int id;
        try
        {
          id = currentProcess.Id;
        }
        finally
        {
          currentProcess?.Dispose();
        }
        shimListenerClient.NotifyShimListener(new DcsShimInfo(name, id), shimData);
        do
        {
          Tracer.TraceInfo("Wait for " + shimData.ToString());
          // A true result means the stop event was signalled within five seconds; otherwise the
          // loop asks CheckState whether to keep waiting. The return still runs the finally
          // cleanup.
          if (stopEvent.WaitOne(5000))
          {
            Tracer.TraceFormatInfo("Received termination notification. Self assembly is requested to be stopped. Set self termination event.", Array.Empty<object>());
            selfStopEvent.Set();
            return;
          }
        }
        while (shimListenerClient.CheckState(shimData, id));
        // Reached only when CheckState returns false.
        Tracer.TraceFormatInfo("Collection will cease to receive updates from host", Array.Empty<object>());
      }
      catch (RemotingException ex)
      {
        string message = "Unable to connect to server";
        Tracer.TraceFormatInfo(message + ". Error: {0}.", ex);
        Ellavan.AuditCore.IConfigServer instance = Ellavan.AuditCore.ConfigServerFactory.GetInstance();
        // The null-conditional makes siteName null when no configuration node exists for this
        // plan.
        string siteName = instance.RetrieveByPathIfExists("ShimDCManager|" + shimData.MpId)?.AttributesDict["Site_name"].GetString();
        new EventLogWrapper((string) null).WriteGeneralEvent(GeneralEvents.ErrorNoTarget(siteName, message));
        // Event maps to StateCollectionStatus, while State and Event2 map to DataCollectionStatus.
        new DataCollectionStatusUpdater(instance).SetCollectionState(shimData.MpId, SCMLib.ConfServer.DataCollection.DataCollectionStatus.Error, (IDictionary<string, SCMLib.ConfServer.DataCollection.DataCollectionStatus>) new Dictionary<string, SCMLib.ConfServer.DataCollection.DataCollectionStatus>(), shimData.DataType == DataType.Event ? StatusNodeName.StateCollectionStatus : StatusNodeName.DataCollectionStatus);
      }
    }
    finally
    {
      if (stopEvent != null)
        stopEvent.Close();
      if (selfStopEvent != null)
        selfStopEvent.Close();
      // Unregistration is wrapped separately so its failure is traced instead of escaping the
      // finally block.
      try
      {
        shimListenerClient?.UnRegisterClientChannel();
      }
      catch (Exception ex)
      {
        Tracer.TraceFormatInfo("Failed channel unregistration and cleanup: {0}", ex);
      }
    }
  }

  private static void InitializeLogging(string mpId, bool isEvent)
  {
    try
    {
      SCMLib.LoggerSettingReader.WellKnownDirectoryListener directoryListener = isEvent ? SCMLib.LoggerSettingReader.WellKnownDirectoryListener.Event : SCMLib.LoggerSettingReader.WellKnownDirectoryListener.State;
      // For an event shim with mpId "42", the name is "DcsShimEvent_42", and the source becomes
      // "<assembly name>_DCS_DcsShimEvent_42".
      string shimName = isEvent ? "DcsShimEvent_" + mpId : "DcsShimState_" + mpId;
      string source = Assembly.GetExecutingAssembly().GetName().Name;
      if (!string.IsNullOrEmpty(shimName))
        source = Funcs.CultureFormatter((IFormatProvider) CultureInfo.InvariantCulture, "{0}_DCS_{1}", source, shimName);
      Ellavan.Common.Logger.Client.Logger.AddDirectoryListener(new DirectoryListenerInfo()
      {
        Name = source,
        Path = HostGlobals.PathInfoProviderInstance.TraceLogPath,
        Level = Ellavan.Common.Logger.ObjectModel.TraceLevel.Info,
        FilesCount = SCMLib.LoggerSettingReader.GetFileCount(directoryListener),
        LogSize = SCMLib.LoggerSettingReader.GetFileSizeMB(directoryListener),
        HeaderOptions = new HeaderOptions(HeaderConditions.OnceAfterLog, (IHeaderMessageProvider) new DefaultHeaderMessageProvider())
      });
    }
    catch (Exception ex)
    {
      // Any failure while adding the listener is traced and swallowed, and the shim runs on
      // without its directory log.
      Tracer.TraceFormatInfo("Unable to check property Software\\Wow6432Node\\Ellavan\\Auditor\\ApplicationServer\\LogLevel. Reason: {0}.", ex.Message);
    }
  }

  private static bool TryParseArguments(string[] args, out DcsShimData shimData)
  {
    DataType type = DataType.State;
    string planId = string.Empty;
    bool checkpointRequested = false;
    string logParentId = null;
    int index;
    // For mp_id and log_parent_id, the value is the text after the first '='; repeated keys
    // overwrite earlier values, and the last mode flag wins. An mp_id argument with no '=' throws
    // IndexOutOfRangeException.
    for (index = 0; index < args.Length; ++index)
    {
      string arg = args[index];
      if (arg.StartsWith("mp_id"))
      {
        planId = arg.Split('=')[1];
        continue;
      }
      if (arg != null)
      {
        if (arg.StartsWith("log_parent_id"))
        {
          logParentId = arg.Split('=')[1];
          continue;
        }
        if (StringComparer.Ordinal.Equals(arg, "checkpoint_data_collection"))
        {
          checkpointRequested = true;
          continue;
        }
        if (StringComparer.Ordinal.Equals(arg, "/Event"))
        {
          type = DataType.Event;
          continue;
        }
        if (StringComparer.Ordinal.Equals(arg, "/Data"))
        {
          type = DataType.State;
          continue;
        }
        if (StringComparer.Ordinal.Equals(arg, "/Event2"))
        {
          type = DataType.Event2;
          continue;
        }
      }
      // Any argument not matched above is rejected. For example, "/Foo" at position 2 gives
      // "Unknown command [2]: /Foo".
      throw new NotSupportedException(string.Format("Unknown command [{0}]: {1}", (object) index, args[index]));
    }
    if (string.IsNullOrEmpty(planId))
    {
      shimData = null;
      return false;
    }
    // "/Data" alone yields true, "/Event" alone yields false, and "/Event
    // checkpoint_data_collection" yields true.
    bool isCheckDataCollection = checkpointRequested | type == DataType.State;
    shimData = new DcsShimData(type, planId, logParentId, isCheckDataCollection);
    return true;
  }

  private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
  {
    // These Trace calls are compiled in only because TRACE is defined at the top of the file.
    System.Diagnostics.Trace.TraceInformation("<ReportEventTraceException>" + sender.ToString() + Environment.NewLine + e.ExceptionObject.ToString());
    System.Diagnostics.Trace.TraceInformation("<ReportEventTraceExceptionIsTerminating>" + e.IsTerminating.ToString());
  }
}
