/*
 * Connects to the product's report server, either directly or on a thread-pool thread through an
 * asynchronous delegate call. ConnectToServer looks up the server from the licence info, sets the
 * state to Running, and sets it to EError if connecting throws. ConnectAsync runs ConnectToServer
 * through BeginInvoke. When it finishes, OnConnectCompleted raises Completed and then calls
 * EndInvoke. Callers read the outcome through GetImportState.
 */
using System;
using System.Diagnostics;
using System.Runtime.Remoting.Messaging;
using EllaVanLib.SRS;
using EllaVanLib;
using EllaVan.ChangeReporterConfigurator;
using EllaVan.SQLReportViewer;
using sessioninterfaces;

internal sealed class ReportServerConnector : ImportHandlerBase
{
    private IChangeReporterProviderLicInfo _LicInfo;
    private ProviderReference _ProviderReference;
    private ImportState _ImportState;
    private SRS_Util _SrsUtil;

    /// <summary>
    /// The event is private, so subscribers attach and detach only through AddCompletedHandler and
    /// RemoveCompletedHandler.
    /// </summary>
    private event ConnectHandler Completed;

    public ReportServerConnector(IChangeReporterProviderLicInfo licInfo, ProviderReference providerReference, ChangeReporterConfiguration configuration, string name)
    {
        _LicInfo = licInfo;
        _ProviderReference = providerReference;
        _SrsUtil = new SRS_Util();
    }

    public void AddCompletedHandler(ConnectHandler handler)
    {
        Completed += handler;
    }

    public void RemoveCompletedHandler(ConnectHandler handler)
    {
        Completed -= handler;
    }

    public void ConnectToServer()
    {
        string reportServer = DB_Utils.GetDBReportServer(_LicInfo.ProductCode, _LicInfo.ProductName);
        // The state is set before connecting, so code that polls GetImportState during the attempt
        // sees Running.
        _ImportState = ImportState.Running;
        try
        {
            GetSrsUtil().Connect(reportServer);
        }
        catch (Exception ex)
        {
            // The exception is stored in the state and the trace and is not rethrown, so on the
            // async path a failure shows only through GetImportState.
            _ImportState = ImportState.EError;
            Trace.TraceError(ex.ToString());
        }
    }

    public void ConnectAsync()
    {
        ConnectHandler handler = new ConnectHandler(ConnectToServer);
        handler.BeginInvoke(new AsyncCallback(OnConnectCompleted), null);
    }

    private void OnConnectCompleted(IAsyncResult result)
    {
        // Copying the event to a local makes the null check and the call use the same delegate,
        // even if another thread removes a handler in between.
        ConnectHandler completed = Completed;
        if (completed != null)
        {
            completed();
        }
        // EndInvoke must be called on the same delegate instance that BeginInvoke used, and it is
        // recovered here from the AsyncResult. The Completed handlers run on the worker thread,
        // not the UI thread.
        AsyncResult asyncResult = (AsyncResult)result;
        ConnectHandler handler = (ConnectHandler)asyncResult.AsyncDelegate;
        handler.EndInvoke(result);
    }

    public ImportState GetImportState()
    {
        return _ImportState;
    }

    private SRS_Util GetSrsUtil()
    {
        return _SrsUtil;
    }

    public delegate void ConnectHandler();
}
