/*
 * Report folder view that chooses which tab of its RootReportFolderUserControl to show and can
 * point the control's browser at the report server. OnShow shows the progress tab while the node's
 * request status is Refresh, and the browser tab otherwise. An action tagged 1 runs
 * OpenReportServerUrl, which builds the URL from the provider's reporting settings.
 * NotifyNodesRefresh sends a refresh, with the provider reference attached, through the folder
 * node.
 */
using System;
using EllaVanLib.SRS;
using EllaVan.SnapInLib;
using EllaVan.SnapInLib.Forms;
using System.Windows.Forms;
using Microsoft.ManagementConsole;
using System.Diagnostics;
using EllaVan.ChangeReporterConfigurator;
using EllaVan.SQLReportViewer;
using sessioninterfaces;

internal sealed class ReportFolderView : ReportFolderBaseView
{
    protected override void OnShow()
    {
        // The control can be null when the view first shows, so the tab is set only once the
        // control exists.
        if (base.Control != null)
        {
            ((RootReportFolderUserControl)base.Control).Tab =
                ((NodeReportFolder)base.ScopeNode).GetRequestStatus() == ActionType.Refresh
                    ? RootReportFolderUserControl.ActiveTab.Progress
                    : RootReportFolderUserControl.ActiveTab.Browser;
        }
        base.OnShow();
    }

    private void OpenReportServerUrl()
    {
        try
        {
            // An exception from this settings check, from building the URL or from parsing the Uri
            // ends up in the catch below.
            CommonFuncs.IsSRSSettingsConfigured(GetProviderReference().SQLReportingSettings);
            string url = GetProviderReference().SQLReportingSettings.SRSReportServer;
            // Appends the localized suffix and puts the looked-up joining string in front of it,
            // unless the server address already ends with that string, so the joiner never appears
            // twice.
            url = url + (url.EndsWith(StringDecoder.LookupString(-310031368))
                             ? LocalizedResources.LocalizedString57()
                             : StringDecoder.LookupString(-310031368) + LocalizedResources.LocalizedString57());
            ((RootReportFolderUserControl)base.Control).Url = new Uri(url);
        }
        catch (Exception ex)
        {
            // The full exception is traced, while the user sees only its message in a message box.
            Trace.TraceError(StringDecoder.LookupString(-310023078), ex.ToString());
            ShowMessage(ex.Message, LocalizedResources.DialogCaption(), MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }
    }

    protected override void OnInitialize(AsyncStatus status)
    {
        base.OnInitialize(status);
    }

    private void OnActionTriggered(object sender, ActionEventArgs args)
    {
        // Unboxing needs Tag to hold a boxed int. Any tag other than 1 returns early.
        int tag = (int)args.Action.Tag;
        if (tag != 1)
        {
            return;
        }
        OpenReportServerUrl();
    }

    public void NotifyNodesRefresh()
    {
        NotifyEventArgs args = new NotifyEventArgs();
        args.Action = ActionType.Refresh;
        // Receiving nodes get the provider reference in Tag.
        args.Tag = GetProviderReference();
        ((NodeReportFolder)base.ScopeNode).NotifyNodes(this, args);
    }
}
