/*
 * Base MMC form view for report folder nodes that passes the owning scope node's data and dialog
 * helpers on to derived views. Each accessor casts base.ScopeNode to NodeReportFolder,
 * IReportFolderNode or BaseScopeNode, or casts its Tag. The view must therefore sit on a node of
 * those types, or the cast throws InvalidCastException.
 */
using System.Windows.Forms;
using Microsoft.ManagementConsole;
using EllaVan.ChangeReporterConfigurator;
using EllaVan.SnapInLib;
using EllaVan.SnapInLib.Forms;
using EllaVan.SQLReportViewer;

internal class ReportFolderBaseView : BaseFormView
{
    public ReportFolder GetReportFolder()
    {
        return ((NodeReportFolder)base.ScopeNode).ReportFolder;
    }

    public ReportsManager GetReportsManager()
    {
        return ((IReportFolderNode)base.ScopeNode).ReportsManager;
    }

    public void SelectReportNode(IReport report)
    {
        // Matches on display name only, with a case-sensitive comparison. The first child with an
        // equal name is selected and the loop stops. Nothing happens if no child matches.
        foreach (ScopeNode child in base.ScopeNode.Children)
        {
            if (child.DisplayName == report.DisplayName)
            {
                base.SelectScopeNode(child);
                break;
            }
        }
    }

    public ChangeReporterConfiguration GetChangeReporterConfiguration()
    {
        // The configuration is read from the scope node's Tag, so whoever creates the node must
        // store a ChangeReporterConfiguration there.
        return (ChangeReporterConfiguration)base.ScopeNode.Tag;
    }

    public ProviderReference GetProviderReference()
    {
        return ((IReportFolderNode)base.ScopeNode).ProviderReference;
    }

    public DialogResult ShowDialog2(Form form)
    {
        return ((BaseScopeNode)base.ScopeNode).ShowDialog(form);
    }

    public DialogResult ShowMessage(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
    {
        return ((BaseScopeNode)base.ScopeNode).ShowDialog(text, caption, buttons, icon);
    }

    public void RefreshNode()
    {
        ((NodeReportFolder)base.ScopeNode).Refresh();
    }
}
