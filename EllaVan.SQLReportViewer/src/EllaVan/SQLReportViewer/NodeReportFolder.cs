/*
 * Management console scope node for one report folder, building its child folder and report nodes
 * on expand or refresh. The root constructor creates the ReportsManager and root folder and
 * subscribes to the shared Notify event, while child nodes are built by LoadChildren and share
 * their parent's ReportsManager and ProviderReference. Notifications for the root's provider
 * select the node, and a Modified notice is kept in lastRequest until GetRequestStatus reads and
 * clears it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.ManagementConsole;

using EllaVan.ChangeReporterProviderInterfaces;
using EllaVan.ChangeReporterConfigurator;
using EllaVan.SnapInLib;

namespace EllaVan.SQLReportViewer
{
  public class NodeReportFolder : BaseScopeNode, IReportFolderNode
  {
    private ReportFolder ParentFolder;
    ReportFolder folder;

    ReportsManager reportsManager;
    ProviderReference providerReference;

    bool isRoot = false;

    ActionType lastRequest = ActionType.None;

    /// <summary>
    /// Child-folder constructor; isRoot stays false, and the node does not subscribe to Notify.
    /// </summary>
    public NodeReportFolder(ReportFolder changeReporterParentFolder, ReportFolder changeReporterFolder,
      ProviderReference providerReference, ReportsManager reportsManager)
      : base(!changeReporterFolder.HasChildrenPartialLoad())
    {
      ParentFolder = changeReporterParentFolder;
      folder = changeReporterFolder;
      this.reportsManager = reportsManager;

      this.providerReference = providerReference;

      this.DisplayName = changeReporterFolder.DisplayName;
      this.AddSmallIcon(LocalizedResources.LocalizedIcon02());
      this.SetViewDescription(typeof(ReportFolderUserControl), typeof(ReportFolderBaseView));
      this.EnabledStandardVerbs = StandardVerbs.Refresh;
      this.Tag = this;

      isRoot =false;
    }

    /// <summary>
    /// Root constructor: if creating the manager or the root configuration throws, the node falls
    /// back to an empty SQLReportConfiguration, and reportsManager stays null or holds the manager
    /// whose CreateRoot failed.
    /// </summary>
    public NodeReportFolder(sessioninterfaces.IChangeReporterProviderLicInfo providerLicInfo, ProviderReference providerReference)
    {
      SQLReportConfiguration reportCfg=null;
      try
      {
        this.reportsManager = new ReportsManager(providerReference);
        reportCfg = this.reportsManager.CreateRoot();
      }
      catch (Exception ex)
      {
        reportCfg = new SQLReportConfiguration();

        // The error box is shown only when HasFreeVersionConstraints returns false for this
        // provider.
        if (!EllaVan.ProviderInteropController.ProviderInteropController.HasFreeVersionConstraints(
            providerReference.ProviderInterfaces,
            EllaVan.ChangeReporterConfigurator.ProviderMetaInfoAccessor.MetaProviderInfo(providerReference).RegistryName,
            providerReference.ProviderPriority))
          sessioninterfaces.ErrorHandlerHelper.ErrorBox(string.Empty, ex, null);
      }

      ParentFolder=null;
      this.folder = reportCfg.RootReport;

      this.providerReference = providerReference;

      this.DisplayName = RootName;
      this.AddSmallIcon(RootIcon);

            
      FormViewDescription fwd = new FormViewDescription();
      fwd.DisplayName = EllaVan.ChangeReporterConfigurator.Constants.DisplayViewName;
      fwd.ControlType = typeof(RootReportFolderUserControl);
      fwd.ViewType = typeof(ReportFolderView);
      this.ViewDescriptions.Add(fwd);
      // The root uses its own view pair, RootReportFolderUserControl with ReportFolderView, as its
      // only and default view.
      this.ViewDescriptions.DefaultIndex = 0; 

      this.Tag = this;

      isRoot = true;

      // Only root nodes subscribe to the static Notify event.
      BaseScopeNode.Notify += new NotifyEventHandler(this.ScopeNodeChanged);
    }

    public static string RootName
    {
      get { return LocalizedResources.LocalizedString13(); }
    }

    public static Icon RootIcon
    {
      get { return LocalizedResources.LocalizedIcon05(); }
    }

    public static Bitmap LargeImage
    {
      get { return LocalizedResources.LocalizedBitmap02(); }
    }

    public static string FeatureDescription
    {
      get { return LocalizedResources.LocalizedString16(); }
    }

    protected override void OnExpand(AsyncStatus status)
    {
      this.LoadChildren();
    }

    protected override void OnRefresh(AsyncStatus status)
    {
      this.LoadChildren();
    }

    /// <summary>
    /// Rebuilds the children from scratch: it partially loads the folder for writing, then adds
    /// folders, then reports; on any error it shows a localized error box, and the children added
    /// so far remain.
    /// </summary>
    private void LoadChildren()
    {
      this.Children.Clear();
      try
      {
        this.reportsManager.PartialLoadReports(this.folder, ReportLoadindMode.Write);

        this.CreateFolders();

        this.CreateReports();

      }
      catch (Exception ex)
      {
        sessioninterfaces.ErrorHandlerHelper.ErrorBox(LocalizedResources.LocalizedString03(), ex, null);
      }
    }

    private void CreateReports()
    {
      foreach (Report report in this.folder.Reports)
      {
        // On-top reports are inserted at index 0, ahead of folders and in reverse order: reports
        // A(top), B and C(top) after folder F give C, A, F, B.
        if (report.IsOnTop)
          this.Children.Insert(0, new ReportNode(folder, report, this.reportsManager, providerReference));
        else
          this.Children.Add(new ReportNode(folder, report, this.reportsManager, providerReference));
      }
    }

    private void CreateFolders()
    {
      foreach (ReportFolder f in this.folder.Folders)
      {
        // Hidden folders get no node; each child shares this node's ReportsManager and
        // ProviderReference.
        if (!ReportFolder.IsHiddenReportFolder(f))
          this.Children.Add(new NodeReportFolder(this.folder, f, providerReference, this.reportsManager));
      }
    }

    public ReportFolder ReportFolder
    {
      get { return this.folder; }
    }

    public ReportsManager ReportsManager
    {
      get { return reportsManager; }
    }

    public new void SetViewDescription(System.Type controlType, System.Type viewType)
    {
      base.SetViewDescription(controlType, viewType);
    }

    /// <summary>
    /// Restores the same control and view pair that the child constructor sets.
    /// </summary>
    public void SetDefaultViewDescription()
    {
      base.SetViewDescription(typeof(ReportFolderUserControl), typeof(ReportFolderBaseView));
    }

    public bool IsRoot
    {
      get { return isRoot; }
    }

    public ProviderReference ProviderReference
    {
      get { return providerReference; }
    }

    #region IReportFolderNode Members
    private void ScopeNodeChanged(object sender, NotifyEventArgs e)
    {
      // Acts only for root nodes whose provider matches the notice's ManagedObjectName and
      // ProviderName; the sender must be a FormView, or the cast throws.
      if (e.Tag != null && e.Tag is ProviderReference)
      {
        ProviderReference skip = e.Tag as ProviderReference;
        if (this.IsRoot && skip.ManagedObjectName == this.ProviderReference.ManagedObjectName && skip.ProviderName == this.ProviderReference.ProviderName)
        {          
          if (e.Action == ActionType.Modified)
          {
            // A Modified notice is remembered in lastRequest before the node is selected; a
            // refresh request only selects it.
            this.lastRequest = ActionType.Modified;
            ((FormView)sender).SelectScopeNode(this);
          }
          else
          {
            if (e.Action == ActionType.RefreshRequrested)
              ((FormView)sender).SelectScopeNode(this);
          }
        }
      }

    }

    /// <summary>
    /// Read-and-clear: the first call after a Modified notice returns Modified, and later calls
    /// return None until lastRequest is set again.
    /// </summary>
    public ActionType GetRequestStatus()
    {
      ActionType res = lastRequest;
      lastRequest = ActionType.None;
      return res;
    }

    public ActionType LastRequest
    {
      get { return lastRequest; }
      set { lastRequest = value; }
    }

    #endregion


    /// <summary>
    /// Same reload as expanding the node or using the console Refresh verb.
    /// </summary>
    public new void Refresh()
    {
      this.LoadChildren();
    }
  }
}
