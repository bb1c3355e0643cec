/*
 * Shows the subscriptions held by the root view's manager in a details list and lets the user add,
 * edit or delete them. Initialize binds the control to a SubscriptionRootView and registers
 * OnRefresh, so both the Load event and each view refresh run InitializeList, which reloads the
 * icon, rebuilds the rows and syncs the buttons. Initialize must run before Load, since every data
 * property reads through the bound view. Add runs a wizard with the view's configuration and
 * provider, then refreshes the node and rebuilds the list. Edit and double-click send an Edit
 * notification through the node, and delete asks for confirmation before asking the node to delete
 * and refresh.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.ManagementConsole;
using EllaVan.ChangeReporterConfigurator;
using EllaVan.SnapInLib;
using sessioninterfaces;
using sessioninterfaces.Collection;

namespace EllaVan.SQLReportViewer.Subscription
{
	/// <summary>
	/// MMC form view that lists subscriptions; each row's Tag holds its Subscription for the edit
	/// and delete handlers.
	/// </summary>
	public class RootSubscriptionUserControl : EllavanUserControl, IFormViewControl
	{
        /// <summary>
        /// Set only by Initialize; the configuration, provider and subscription properties all read
        /// through it, so they throw until Initialize has run.
        /// </summary>
        SubscriptionRootView m_view;
        private System.ComponentModel.IContainer components;
        private ListView lstSubscriptions;
        private PictureBox picSubscriptions;
        private Label lblTitle;
        private Label lblSeparator;
        private Label lblDescription;
        private Label lblSubscriptions;
        private ColumnHeader colName;
        private ColumnHeader colEnabled;
        private ColumnHeader colSchedule;
        private ImageList imageList;
        private Button btnAdd;
        private Button btnEdit;
        private Button btnDelete;
        private ColumnHeader colReport;

		public RootSubscriptionUserControl()
		{
			InitializeComponent();
		}

		public void Initialize(FormView view)
		{
            // to make license control identical for Console and Tasks
            LicenseClickSender = view;
			// The view must be a SubscriptionRootView; otherwise m_view is null and the next line
			// throws.
			m_view = view as SubscriptionRootView;
			// Every refresh of the root view rebuilds the list and the button state.
			m_view.AddRefreshed(OnRefresh);
		}

        SubscriptionRootView SQLViewerRootNode 
        { get { return m_view; } }

		/// <summary>
		/// Read from the view on each access rather than cached; only btnAdd_Click uses it, to
		/// build the wizard.
		/// </summary>
		private ChangeReporterConfiguration ChangeReporterConfiguration
		{ get { return SQLViewerRootNode.GetConfiguration(); } }

		private ProviderReference Provider
		{ get { return SQLViewerRootNode.GetProviderReference(); } }

		// set up the clock image in the image list
		private void SetImage()
		{
			// Clearing first keeps the clock icon at index 0, which CreateListViewItem relies on.
			imageList.Images.Clear();
			imageList.Images.Add(LocalizedResources.LocalizedIcon03());
		}

		private void InitializeList()
		{
			SetImage();
			PopulateListView();
			// This runs after PopulateListView, which may have selected the first row, so Edit and
			// Delete match the selection.
			ToggleButtons(lstSubscriptions.SelectedItems.Count > 0);
		}

		/// <summary>
		/// Re-read from the view's manager on every access, so each rebuild lists the manager's
		/// current collection.
		/// </summary>
		private Collection<Subscription> Subscriptions
		{ get { return SQLViewerRootNode.GetManager().Collection; } }


		/// <summary>
		/// Clearing first makes a rebuild replace the rows rather than append duplicates; an empty
		/// collection leaves the list empty with nothing selected.
		/// </summary>
		private void PopulateListView()
		{
			lstSubscriptions.Items.Clear();

			foreach (Subscription subscription in Subscriptions)
			{
				lstSubscriptions.Items.Add(CreateListViewItem(subscription));
			}

			// set column width
			int offset = 0;
			// A width of -2 sizes a column to fit its header or its contents, whichever is wider.
			// Reading Width back gives real pixels, which are summed in offset.
			foreach (ColumnHeader col in lstSubscriptions.Columns)
			{
				// A column titled "Last Updated" instead takes the width left by the columns
				// before it, less 25 pixels: with the list's 652 pixels and 500 already used, it
				// gets 127.
				if (col.Text != "Last Updated")
				{
					col.Width = -2;
					offset += col.Width;
				}
				else
					col.Width = lstSubscriptions.Width - offset - 25;
			}

			// Selecting the first row leaves Edit and Delete usable after a reload.
			if (lstSubscriptions.Items.Count > 0)
				lstSubscriptions.Items[0].Selected = true;
		}

		/// <summary>
		/// Builds one row with the name as main text, the clock icon and the subscription in Tag;
		/// the edit and delete handlers read Tag back, so a row without it would pass null to them.
		/// </summary>
		private ListViewItem CreateListViewItem(Subscription subscription)
		{
			ListViewItem item = new ListViewItem();
            
			item.Text = subscription.Name;
            item.ImageIndex = 0; // clock icon
			item.Tag = subscription;
            ListViewItem.ListViewSubItem stSubscriptionType
				= new ListViewItem.ListViewSubItem();
            
			// Sub-items must follow the column order: Report, Enabled, Schedule. Report must not
			// be null.
			stSubscriptionType.Text = subscription.Report.Name.ToString();
			item.SubItems.Add(stSubscriptionType);

			ListViewItem.ListViewSubItem stSubscriptionEnabled
				= new ListViewItem.ListViewSubItem();
            
			stSubscriptionEnabled.Text = subscription.Enabled ? "Yes" : "No";
			item.SubItems.Add(stSubscriptionEnabled);

			ListViewItem.ListViewSubItem stSubscriptionScope
				= new ListViewItem.ListViewSubItem();

			// The Schedule column shows whatever ScheduleInfo.ToString returns; a null
			// ScheduleInfo throws here.
			stSubscriptionScope.Text = subscription.ScheduleInfo.ToString();
			item.SubItems.Add(stSubscriptionScope);

			return item;
		}

		private void EditSubscription (Subscription subscription)
		{
			NotifyEventArgs arguments = new NotifyEventArgs();
			arguments.Action = EllaVan.SnapInLib.ActionType.Edit;
			arguments.Tag = subscription;
			// Editing is routed through a node notification rather than opening a dialog here.
			SQLViewerRootNode.NotifyNodes2(arguments);
		}
		/// <summary>
		/// Public so that Initialize can register it as the view's refreshed handler.
		/// </summary>
		public void OnRefresh(object sender, EventArgs e)
		{
			InitializeList();
		}
		private void btnAdd_Click(object sender, EventArgs e)
		{
			SubscriptionWizard wizard = new SubscriptionWizard(ChangeReporterConfiguration, Provider);
			wizard.Start(this);
			// This runs once wizard.Start returns. The node is refreshed before the list is
			// rebuilt from its manager.
			SQLViewerRootNode.RefreshAndNotify();
			PopulateListView();
		}

		private void btnEdit_Click(object sender, EventArgs e)
		{
            // The guard stops a click with nothing selected from reaching SelectedItems[0].
            if(lstSubscriptions.SelectedItems.Count > 0)
            {
			    // MultiSelect is off, so index 0 is the only selected row.
			    Subscription subscription = lstSubscriptions.SelectedItems[0].Tag as Subscription;
			    EditSubscription(subscription);
            }
		}

		private void btnDelete_Click(object sender, EventArgs e)
		{
            if(lstSubscriptions.SelectedItems.Count > 0)
            {
				// Only an explicit Yes deletes.
				DialogResult dr1 = MessageBox.Show(LocalizedStrings.GetLocalizedText03(), LocalizedStrings.GetLocalizedText04(), MessageBoxButtons.YesNo, MessageBoxIcon.Question);
				if (dr1 == DialogResult.Yes)
				{
					Subscription subscription = lstSubscriptions.SelectedItems[0].Tag as Subscription;
					DeleteSubscription(subscription);
				}
			}
		}

		/// <summary>
		/// The rows are rebuilt only when the view raises the refresh that Initialize subscribed
		/// to.
		/// </summary>
		private void DeleteSubscription(Subscription subscription)
		{
            SQLViewerRootNode.DeleteSubscription2(subscription);
			// Unlike btnAdd_Click, no PopulateListView call follows here.
			SQLViewerRootNode.RefreshAndNotify();
		}
		private void lstSubscriptions_SelectedIndexChanged(object sender, EventArgs e)
		{
			ToggleButtons(lstSubscriptions.SelectedItems.Count > 0);
		}
		/// <summary>
		/// Add is never toggled, so adding stays possible when the list is empty.
		/// </summary>
		private void ToggleButtons(bool enable)
		{
			btnEdit.Enabled = enable;
			btnDelete.Enabled = enable;
		}
		/// <summary>
		/// Double-clicking a row does the same as Edit, with the same guard against an empty
		/// selection.
		/// </summary>
		private void lstSubscriptions_MouseDoubleClick(object sender, MouseEventArgs e)
		{
            if(lstSubscriptions.SelectedItems.Count > 0)
            {
			    Subscription subscription = lstSubscriptions.SelectedItems[0].Tag as Subscription;
			    EditSubscription(subscription);
            }
		}

        /// <summary>
        /// imageList is created inside components, so disposing the container frees the icon images
        /// as well.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The column order set here must match the sub-item order in CreateListViewItem. Load is
        /// wired to InitializeList, so the list fills the first time the control is shown.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RootSubscriptionUserControl));
            this.lstSubscriptions = new System.Windows.Forms.ListView();
            this.colName = new System.Windows.Forms.ColumnHeader();
            this.colReport = new System.Windows.Forms.ColumnHeader();
            this.colEnabled = new System.Windows.Forms.ColumnHeader();
            this.colSchedule = new System.Windows.Forms.ColumnHeader();
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            this.picSubscriptions = new System.Windows.Forms.PictureBox();
            this.lblTitle = new System.Windows.Forms.Label();
            this.lblSeparator = new System.Windows.Forms.Label();
            this.lblDescription = new System.Windows.Forms.Label();
            this.lblSubscriptions = new System.Windows.Forms.Label();
            this.btnAdd = new System.Windows.Forms.Button();
            this.btnEdit = new System.Windows.Forms.Button();
            this.btnDelete = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.picSubscriptions)).BeginInit();
            this.SuspendLayout();
            // 
            // lstSubscriptions
            // 
            this.lstSubscriptions.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colName,
            this.colReport,
            this.colEnabled,
            this.colSchedule});
            this.lstSubscriptions.FullRowSelect = true;
            this.lstSubscriptions.HideSelection = false;
            this.lstSubscriptions.Location = new System.Drawing.Point(81, 193);
            this.lstSubscriptions.MultiSelect = false;
            this.lstSubscriptions.Name = "lstSubscriptions";
            this.lstSubscriptions.Size = new System.Drawing.Size(652, 195);
            this.lstSubscriptions.SmallImageList = this.imageList;
            this.lstSubscriptions.TabIndex = 107;
            this.lstSubscriptions.UseCompatibleStateImageBehavior = false;
            this.lstSubscriptions.View = System.Windows.Forms.View.Details;
            this.lstSubscriptions.SelectedIndexChanged += new System.EventHandler(this.lstSubscriptions_SelectedIndexChanged);
            this.lstSubscriptions.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.lstSubscriptions_MouseDoubleClick);
            // 
            // colName
            // 
            this.colName.Text = "Name";
            this.colName.Width = 190;
            // 
            // colReport
            // 
            this.colReport.Text = "Report";
            this.colReport.Width = 95;
            // 
            // colEnabled
            // 
            this.colEnabled.Text = "Enabled";
            this.colEnabled.Width = 190;
            // 
            // colSchedule
            // 
            this.colSchedule.Text = "Schedule";
            this.colSchedule.Width = 408;
            // 
            // imageList
            // 
            this.imageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
            this.imageList.ImageSize = new System.Drawing.Size(16, 16);
            this.imageList.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // picSubscriptions
            // 
            this.picSubscriptions.Image = ((System.Drawing.Image)(resources.GetObject("picSubscriptions.Image")));
            this.picSubscriptions.Location = new System.Drawing.Point(23, 63);
            this.picSubscriptions.Name = "picSubscriptions";
            this.picSubscriptions.Size = new System.Drawing.Size(48, 48);
            this.picSubscriptions.TabIndex = 108;
            this.picSubscriptions.TabStop = false;
            // 
            // lblTitle
            // 
            this.lblTitle.AutoSize = true;
            this.lblTitle.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lblTitle.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(51)))), ((int)(((byte)(153)))));
            this.lblTitle.Location = new System.Drawing.Point(77, 78);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new System.Drawing.Size(105, 20);
            this.lblTitle.TabIndex = 122;
            this.lblTitle.Text = "Subscriptions";
            // 
            // lblSeparator
            // 
            this.lblSeparator.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblSeparator.Location = new System.Drawing.Point(153, 89);
            this.lblSeparator.Name = "lblSeparator";
            this.lblSeparator.Size = new System.Drawing.Size(665, 2);
            this.lblSeparator.TabIndex = 121;
            this.lblSeparator.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblDescription
            // 
            this.lblDescription.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lblDescription.Location = new System.Drawing.Point(78, 105);
            this.lblDescription.Name = "lblDescription";
            this.lblDescription.Size = new System.Drawing.Size(734, 36);
            this.lblDescription.TabIndex = 123;
            this.lblDescription.Text = "Subscriptions deliver the selected reports on a schedule.";
            // 
            // lblSubscriptions
            // 
            this.lblSubscriptions.AutoSize = true;
            this.lblSubscriptions.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lblSubscriptions.Location = new System.Drawing.Point(78, 165);
            this.lblSubscriptions.Name = "lblSubscriptions";
            this.lblSubscriptions.Size = new System.Drawing.Size(84, 15);
            this.lblSubscriptions.TabIndex = 124;
            this.lblSubscriptions.Text = "Subscriptions:";
            // 
            // btnAdd
            // 
            this.btnAdd.Location = new System.Drawing.Point(742, 193);
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new System.Drawing.Size(75, 23);
            this.btnAdd.TabIndex = 131;
            this.btnAdd.Text = "Add...";
            this.btnAdd.UseVisualStyleBackColor = true;
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
            // 
            // btnEdit
            // 
            this.btnEdit.Location = new System.Drawing.Point(742, 222);
            this.btnEdit.Name = "btnEdit";
            this.btnEdit.Size = new System.Drawing.Size(75, 23);
            this.btnEdit.TabIndex = 132;
            this.btnEdit.Text = "Edit...";
            this.btnEdit.UseVisualStyleBackColor = true;
            this.btnEdit.Click += new System.EventHandler(this.btnEdit_Click);
            // 
            // btnDelete
            // 
            this.btnDelete.Location = new System.Drawing.Point(742, 251);
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = new System.Drawing.Size(75, 23);
            this.btnDelete.TabIndex = 133;
            this.btnDelete.Text = "Delete";
            this.btnDelete.UseVisualStyleBackColor = true;
            this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
            // 
            // RootSubscriptionUserControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Controls.Add(this.btnDelete);
            this.Controls.Add(this.btnEdit);
            this.Controls.Add(this.btnAdd);
            this.Controls.Add(this.lblSubscriptions);
            this.Controls.Add(this.lblDescription);
            this.Controls.Add(this.lblTitle);
            this.Controls.Add(this.lblSeparator);
            this.Controls.Add(this.picSubscriptions);
            this.Controls.Add(this.lstSubscriptions);
            this.Name = "RootSubscriptionUserControl";
            this.ShowLicense = true;
            this.Size = new System.Drawing.Size(832, 626);
            this.Load += new System.EventHandler((sender, e) => InitializeList());
            this.Controls.SetChildIndex(this.lstSubscriptions, 0);
            this.Controls.SetChildIndex(this.picSubscriptions, 0);
            this.Controls.SetChildIndex(this.lblSeparator, 0);
            this.Controls.SetChildIndex(this.lblTitle, 0);
            this.Controls.SetChildIndex(this.lblDescription, 0);
            this.Controls.SetChildIndex(this.lblSubscriptions, 0);
            this.Controls.SetChildIndex(this.btnAdd, 0);
            this.Controls.SetChildIndex(this.btnEdit, 0);
            this.Controls.SetChildIndex(this.btnDelete, 0);
            ((System.ComponentModel.ISupportInitialize)(this.picSubscriptions)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
	}
}
