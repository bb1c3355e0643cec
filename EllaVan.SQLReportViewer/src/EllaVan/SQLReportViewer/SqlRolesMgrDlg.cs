/*
 * Lets a user view and edit an e-mail list kept in a SQL table whose name is built from the role,
 * and keeps Reporting Services policies in step with it. On load, the rows whose isdisabled value
 * matches the permission string fill the list. Add inserts a row and then grants the view role on
 * the report server; if that grant fails, it deletes the row again. Delete asks for confirmation,
 * then for each selected entry deletes the row, removes the list item and strips the view role
 * from that user's policy.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using EllaVanLib.SRS;
using EllaVanLib.SRS.Security;
using System.Data;
using System.Data.SqlClient;
using Microsoft.SqlServer.ReportingServices2005;
using EllaVan.SnapInLib;

namespace EllaVan.SQLReportViewer {
  public class SqlRolesMgrDlg : Form {
    
		private System.ComponentModel.IContainer components;
    private Button buttonAdd;
    private Button buttonDelete;
    private ListView listView1;
    private ColumnHeader columnHeader1;
    private Label label1;
    private EllaVanLib.HorizLine horizLine1;
    private Button buttonOK;
    private SaveFileDialog saveFileDialog1;

    private string connstr;
    /// <summary>
    /// Each {0} is filled with the escaped role, giving a table such as [dbo].[dl_Sales]; every
    /// other value goes in as a SQL parameter.
    /// </summary>
    private string _sqlrec = @"select recipientemail from [dbo].[dl_{0}] where isdisabled = @isdisabled";
    private string _sqlstr_add = @"INSERT [dbo].[dl_{0}] (recipientemail, isdisabled, username, server, database_name) VALUES (@email, 'False', 'testnull', 'testnull', @database)";
    private string _sqlstr_rem = @"DELETE FROM [dbo].[dl_{0}] WHERE recipientemail = @email  AND database_name=@database";
    private string role;
    private string permcheck;
    private string database;
    private string reportServerUrl;

    /// <summary>
    /// RefreshState has to run after InitializeComponent because it reads buttonDelete and
    /// listView1; the list itself is filled later, in the Load handler.
    /// </summary>
    public SqlRolesMgrDlg(string ConnectionString, string Role, string Permissions, string Database, string reportServerUrl) {
      connstr = ConnectionString;
      role = Role;
      permcheck = Permissions;
      database = Database;
      this.reportServerUrl = reportServerUrl;
      InitializeComponent();
      RefreshState();
    }
    protected override void Dispose(bool disposing) {
      if( disposing ) {
        if(components != null) {
          components.Dispose();
        }
      }
      base.Dispose( disposing );
    }
    
    /// <summary>
    /// The Add handler trims the entered name and shows an error if FindItemWithText finds an item
    /// whose text starts with it; otherwise the database and report server are updated before the
    /// item is listed, so a failed add never appears in the list.
    /// </summary>
    private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SqlRolesMgrDlg));
			this.buttonAdd = new System.Windows.Forms.Button();
			this.buttonDelete = new System.Windows.Forms.Button();
			this.listView1 = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.label1 = new System.Windows.Forms.Label();
			this.horizLine1 = new EllaVanLib.HorizLine();
			this.buttonOK = new System.Windows.Forms.Button();
			this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
			this.SuspendLayout();
			// 
			// buttonAdd
			// 
			this.buttonAdd.Location = new System.Drawing.Point(309,25);
			this.buttonAdd.Name = "buttonAdd";
			this.buttonAdd.Size = new System.Drawing.Size(75,23);
			this.buttonAdd.TabIndex = 2;
			this.buttonAdd.Text = "Add";
			this.buttonAdd.UseVisualStyleBackColor = true;
			this.buttonAdd.Click += new System.EventHandler(delegate(object sender, System.EventArgs e) {
				string word = string.Empty;

			    try {

			      UserInputForm inputUser = new UserInputForm();
            if( inputUser.ShowDialog() == DialogResult.OK ) {
              word = inputUser.NewMember.Trim();

              if( listView1.FindItemWithText(word) == null ) {
                AddToSqlServer(word);
                listView1.Items.Add(word);
              }
              else {
                MessageBox.Show(this, string.Format(UiResources.GetStringResource4(), word), LocalizedResources.DialogCaption(), MessageBoxButtons.OK, MessageBoxIcon.Error);
              }
            }
			    }
			    catch( Exception ex ) {
			      Trace.TraceError("SqlRolesMgrDlg.CheckBoxChanged(): " + ex.ToString());
			      EllaVan.SnapInLib.Forms.ErrorBoxWithDetails.Show(UiResources.GetStringResource5(), ex.Message, UiResources.GetStringResource3(), this);
			    }
			});
			// 
			// buttonDelete
			// 
			this.buttonDelete.Location = new System.Drawing.Point(309,54);
			this.buttonDelete.Name = "buttonDelete";
			this.buttonDelete.Size = new System.Drawing.Size(75,23);
			this.buttonDelete.TabIndex = 3;
			this.buttonDelete.Text = "Delete";
			this.buttonDelete.UseVisualStyleBackColor = true;
			this.buttonDelete.Click += new System.EventHandler(this.delete_click);
			// 
			// listView1
			// 
			this.listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[1] { this.columnHeader1
			});
			this.listView1.FullRowSelect = true;
			this.listView1.HideSelection = false;
			this.listView1.Location = new System.Drawing.Point(12,25);
			this.listView1.Name = "listView1";
			this.listView1.Size = new System.Drawing.Size(291,235);
			this.listView1.TabIndex = 1;
			this.listView1.UseCompatibleStateImageBehavior = false;
			this.listView1.View = System.Windows.Forms.View.Details;
			this.listView1.SelectedIndexChanged += new System.EventHandler(this.listView1_SelectedIndexChanged);
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "E-mail";
			this.columnHeader1.Width = 279;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(14,9);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(289,13);
			this.label1.TabIndex = 0;
			this.label1.Text = "Users and Groups visible to the current role and its permissions:";
			// 
			// horizLine1
			// 
			this.horizLine1.Location = new System.Drawing.Point(4,266);
			this.horizLine1.Name = "horizLine1";
			this.horizLine1.Size = new System.Drawing.Size(380,13);
			this.horizLine1.TabIndex = 4;
			this.horizLine1.Text = "horizLine1";
			// 
			// buttonOK
			// 
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.Location = new System.Drawing.Point(309,285);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(75,23);
			this.buttonOK.TabIndex = 5;
			this.buttonOK.Text = "Close";
			this.buttonOK.UseVisualStyleBackColor = true;
			this.AcceptButton = this.buttonOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F,13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(396,320);
			this.Controls.Add(this.buttonDelete);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.horizLine1);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.listView1);
			this.Controls.Add(this.buttonAdd);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SqlRolesMgrDlg";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Advance SQL Report Viewer";
			this.Load += new System.EventHandler(this.SqlRolesMgrDlg_Load);
			this.ResumeLayout(false);
			this.PerformLayout();
    }

    private bool AskConfirm() {
      DialogResult dr = MessageBox.Show(UiResources.GetStringResource2(),
        UiResources.GetStringResource3(),
        MessageBoxButtons.YesNo,
        MessageBoxIcon.Question);
      return (dr == DialogResult.Yes);
    }

    private static string EscapeIdentifier(string name) {
      // Doubles each closing bracket so the role stays inside the [dl_...] brackets, e.g. a]b
      // becomes a]]b; a null role passes through and string.Format turns it into an empty name.
      return name == null ? null : name.Replace("]", "]]");
    }

    private void DelFromSqlServer(string email) {
      using (SqlConnection cn = new SqlConnection(connstr)) {
        cn.Open();
        string strdel = string.Format(_sqlstr_rem, EscapeIdentifier(role));
        using (SqlCommand cmd = cn.CreateCommand()) {
          cmd.CommandText = strdel;
          // A null parameter value would send no value at all, so a null e-mail or database
          // becomes an empty string.
          cmd.Parameters.AddWithValue("@email", email ?? string.Empty);
          cmd.Parameters.AddWithValue("@database", database ?? string.Empty);
          cmd.ExecuteNonQuery();
        }
      }
    }
    private void delete_click(object sender, EventArgs e) {
      if( !AskConfirm() )
        return;
      try {
        // Each entry is removed from the table first, then from the list, then from the report
        // server, and only the report server call trims the text; an exception stops the loop, and
        // entries already handled stay removed.
        foreach( ListViewItem item in listView1.SelectedItems ) {
          DelFromSqlServer(item.Text);
          listView1.Items.Remove(item);
          RemoveFromReportServer(item.Text.Trim());
        }

      }
      catch( Exception ex ) {
        Trace.TraceError("SqlRolesMgrDlg.delete_click(): " + ex.ToString());
        MessageBox.Show(this, ex.Message, LocalizedResources.DialogCaption(), MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
    }

    /// <summary>
    /// The row is inserted before the report server is touched; if granting the view role fails,
    /// the row is deleted again and the exception rethrown, so the Add handler reports it and does
    /// not list the entry.
    /// </summary>
    private void AddToSqlServer(string email) {
      using (SqlConnection cn = new SqlConnection(connstr)) {
        cn.Open();
        string strdel = string.Format(_sqlstr_add, EscapeIdentifier(role));
        using( SqlCommand cmd = cn.CreateCommand() ) {
          cmd.Connection = cn;
          cmd.CommandText = strdel;
          cmd.Parameters.AddWithValue("@email", email ?? string.Empty);
          cmd.Parameters.AddWithValue("@database", database ?? string.Empty);
          cmd.ExecuteNonQuery();
        }
      }

      try {
        AddToReportServer(email);
      }
      catch( Exception ex ) {
        Trace.TraceError("SqlRolesMgrDlg.AddToSqlServer(): " + ex.ToString());
        RemoveFromSqlServer(email);
        throw;
      }
    }

    private void RemoveFromSqlServer(string email) {
      DelFromSqlServer(email);
    }

    private string GetReportServerExceptionMessage(SqlException exc) {
      return exc.Errors.Count > 0 ? exc.Errors[0].Message : exc.Message;
    }

    /// <summary>
    /// Finds the user's policy by case-insensitive name, or creates and adds one, and returns
    /// without saving if it already holds the view role. If the server has no role by that name,
    /// the default role is written with SetRoleProperties and used instead.
    /// </summary>
    private void AddToReportServer(string userName) {
      using (EllaVanLib.SRS.SRS_Util srv = new EllaVanLib.SRS.SRS_Util()) {
        srv.Connect(reportServerUrl);
        srv.ValidateServer();

        PolicyManager mgr = new PolicyManager(reportServerUrl);
        mgr.LoadPolicies();

        List<Policy> policies = mgr.GetPolicies2();
        Policy policy = policies.Find(delegate(Policy p) { return p.GroupUserName.ToLower() == userName.ToLower(); });
        if( policy == null ) {
          policy = new Policy();
          policy.GroupUserName = userName;
          mgr.GetPolicies2().Add(policy);
        }

        if( PolicyManager.HasRoleNamed(policy, MgrTask.TaskView.Name_GUID) )
          return;

        Role role = PolicyManager.FindRoleByName(mgr.GetRoles(), MgrTask.TaskView.Name_GUID);
        if( role == null ) {
          DefaultRoleBuilder builder = new DefaultRoleBuilder();
          ReportRole rolep = builder.GetDefaultRole(default(RoleFilter));
          srv.SetRoleProperties(rolep.Name, rolep.Description, rolep.GetTasks());
          role = rolep;
        }

        // With no roles yet, a one-element array is made; otherwise the array is copied into a
        // list, extended by one and put back.
        if( policy.Roles == null ) {
          policy.Roles = new Role[1] { role };
        }
        else {
          List<Role> roles = new List<Role>(policy.Roles);
          roles.Add(role);
          policy.Roles = roles.ToArray();
        }

        mgr.SavePolicies();

      }

    }

    /// <summary>
    /// Finds the user's policy by case-insensitive name; if it holds the view role, the whole
    /// policy is dropped when that is its only role, otherwise just that role is taken out of its
    /// array.
    /// </summary>
    private void RemoveFromReportServer(string userName) {
      PolicyManager mgr = new PolicyManager(reportServerUrl);
      mgr.LoadPolicies();
      
      Policy pol = mgr.GetPolicies2().Find(delegate(Policy p) { return p.GroupUserName.ToLower() == userName.ToLower(); });
      if( pol != null && PolicyManager.HasRoleNamed(pol, MgrTask.TaskView.Name_GUID) ) {
        if( pol.Roles.Length == 1 ) {
          mgr.GetPolicies2().Remove(pol);
        }
        else {
          List<Role> roles = new List<Role>(pol.Roles);
          Role role = PolicyManager.FindRoleByName(pol.Roles, MgrTask.TaskView.Name_GUID);
          roles.Remove(role);
          pol.Roles = roles.ToArray();
        }
        mgr.SavePolicies();
      }
      
      mgr.SavePolicies();
    }


    private void SqlRolesMgrDlg_Load(object sender, EventArgs e) {

      try {
        using (SqlConnection cn = new SqlConnection(connstr)) {
          cn.Open();
          string strsql = string.Format(_sqlrec, EscapeIdentifier(role));
          SqlDataAdapter adap = new SqlDataAdapter(strsql, cn);
          // Only rows whose isdisabled equals the permission string are listed; a null permission
          // is sent as an empty string.
          adap.SelectCommand.Parameters.AddWithValue("@isdisabled", permcheck ?? string.Empty);
          DataTable dt = new DataTable();
          adap.Fill(dt);
          foreach( DataRow item in dt.Rows ) {
            listView1.Items.Add(item[0].ToString());
          }
        }
      }
      catch( Exception ex ) {
        Trace.TraceError("SqlRolesMgrDlg.SqlRolesMgrDlg_Load(): " + ex.ToString());
        MessageBox.Show(this, ex.Message, LocalizedResources.DialogCaption(), MessageBoxButtons.OK, MessageBoxIcon.Error);

      }
    }

    private void listView1_SelectedIndexChanged(object sender, EventArgs e) {
      RefreshState();
    }

    /// <summary>
    /// Runs at construction and on every selection change, so Delete is enabled only while at least
    /// one entry is selected.
    /// </summary>
    private void RefreshState() {
      buttonDelete.Enabled = listView1.SelectedItems.Count > 0;
    }
  }
}
