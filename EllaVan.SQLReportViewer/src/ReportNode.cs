using System;
using Microsoft.ManagementConsole;
using EllaVan.ChangeReporterConfigurator;
using EllaVan.SnapInLib;
using EllaVan.SQLReportViewer;

/// <summary>
/// The node corresponding to a report in the report manager
/// </summary>
sealed class ReportNode : BaseScopeNode, IReportFolderNode
{
	private ReportFolder m_folder = null;
	private Report m_report = null;
	private ProviderReference m_ProviderReference = null;
	private ReportsManager m_reportManager = null;

	/// <summary>
	/// Creates a node for the report with the default form view
	/// </summary>
	/// <param name="folder"></param>
	/// <param name="report"></param>
	/// <param name="manager"></param>
	/// <param name="externalDataSource"></param>
	public ReportNode(ReportFolder folder, Report report, ReportsManager manager, ProviderReference externalDataSource)
		: base(true)
	{
		m_folder = folder;
		m_report = report;
		m_ProviderReference = externalDataSource;
		m_reportManager = manager;

		//Set Display name
		DisplayName = report.DisplayName;

		//Set Icon depends upon the reporting services item type
		System.Drawing.Icon icon = null;
		// A report type not listed here leaves icon null, and that null is still passed to
		// AddSmallIcon.
		switch (report.Type)
		{
			case ReportType.Report:
				icon = LocalizedResources.LocalizedIcon03();
				break;

			case ReportType.Chart:
				icon = LocalizedResources.LocalizedIcon01();
				break;

			case ReportType.Matrix:
				icon = LocalizedResources.LocalizedIcon06();
				break;
			case ReportType.Snapshot:
				icon = LocalizedResources.LocalizedIcon07();
				break;
		}
		AddSmallIcon(icon);

		//Set description for main view
		SetDefaultViewDescription();

		// Set the tag for the node to be used in notify processing
		base.Tag = this;
	}

	/// <summary>
	/// Creates a node with the given name and icon and, if both types are given, a custom form view
	/// </summary>
	/// <param name="folder"></param>
	/// <param name="report"></param>
	/// <param name="name"></param>
	/// <param name="icon"></param>
	/// <param name="controlType"></param>
	/// <param name="viewType"></param>
	public ReportNode(ReportFolder folder, Report report, string name, System.Drawing.Icon icon, System.Type controlType, System.Type viewType)
	{
		// This constructor leaves the provider reference and reports manager null.
		// ProviderReference and ReportsManager then return null, and Configuration cannot be read.
		m_folder = folder;
		m_report = report;

		//Set Display name
		DisplayName = name;

		AddSmallIcon(icon);

		// If either type is missing, this constructor adds no view description.
		if (controlType != null && viewType != null)
		{
			//Set description for view
			FormViewDescription description = new FormViewDescription();
			description.DisplayName = "Activity View";
			description.ControlType = controlType;
			description.ViewType = viewType;

			ViewDescriptions.Add(description);
			ViewDescriptions.DefaultIndex = 0;
		}
		// Set the tag for the node to be used in notify processing
		base.Tag = this;
	}

	public Report GetReport()
	{
		return m_report;
	}

	public ProviderReference ProviderReference
	{
		get
		{
			return m_ProviderReference;
		}
	}

	public ReportsManager ReportsManager
	{
		get
		{
			return m_reportManager;
		}
	}

	ChangeReporterConfiguration Configuration
	{
		get
		{
			// Casts to the concrete configurator. A provider holding another implementation makes
			// this throw InvalidCastException.
			return ((EllaVan.ChangeReporterConfigurator.ChangeReporterConfigurator)m_ProviderReference.ChangeReporterConfigurator).Configuration;
		}
	}

	/// <summary>
	/// Hides the base method. Calls made through a base-typed reference reach the base method, not
	/// this one.
	/// </summary>
	public new void SetViewDescription(Type controlType, Type viewType)
	{
		base.SetViewDescription(controlType, viewType);
	}

	public void SetDefaultViewDescription()
	{
		SetViewDescription(typeof(ReportUserControl), typeof(ReportView));
	}

	protected override void OnRefresh(AsyncStatus status)
	{
		base.OnRefresh(status);
	}

	/// <summary>
	/// Lets views send notifications through this node's NotifyNodes.
	/// </summary>
	public void RelayNotification(object sender, NotifyEventArgs args)
	{
		base.NotifyNodes(sender, args);
	}

	public void NotifyRefresh()
	{
		// The Refresh notification carries no Tag; receivers rely on the sender and the action.
		NotifyEventArgs args = new NotifyEventArgs();
		args.Action = ActionType.Refresh;
		RelayNotification(this, args);
	}
}
