namespace EventManager
{
    partial class FormEventViewer
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormEventViewer));
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.numericalStartDate = new System.Windows.Forms.DateTimePicker();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.numericalEndDate = new System.Windows.Forms.DateTimePicker();
            this.cmbComputers = new System.Windows.Forms.ComboBox();
            this.cmbEventLogs = new System.Windows.Forms.ComboBox();
            this.buttonExit = new System.Windows.Forms.Button();
            this.viewButton = new System.Windows.Forms.Button();
            this.label5 = new System.Windows.Forms.Label();
            this.cmbProfileList = new System.Windows.Forms.ComboBox();
            this.label6 = new System.Windows.Forms.Label();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // numericalStartDate
            // 
            resources.ApplyResources(this.numericalStartDate, "numericalStartDate");
            this.numericalStartDate.Name = "numericalStartDate";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // numericalEndDate
            // 
            resources.ApplyResources(this.numericalEndDate, "numericalEndDate");
            this.numericalEndDate.Name = "numericalEndDate";
            // 
            // cmbComputers
            // 
            this.cmbComputers.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbComputers.FormattingEnabled = true;
            resources.ApplyResources(this.cmbComputers, "cmbComputers");
            this.cmbComputers.Name = "cmbComputers";
            this.cmbComputers.SelectedValueChanged += new System.EventHandler(this.cmbComputers_SelectedValueChanged);
            // 
            // cmbEventLogs
            // 
            this.cmbEventLogs.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbEventLogs.FormattingEnabled = true;
            resources.ApplyResources(this.cmbEventLogs, "cmbEventLogs");
            this.cmbEventLogs.Name = "cmbEventLogs";
            this.cmbEventLogs.SelectedIndexChanged += new System.EventHandler(this.cmbEventLogs_SelectedIndexChanged);
            this.cmbEventLogs.Leave += new System.EventHandler(this.cmbEventLogs_DropDownClosed);
            // 
            // buttonExit
            // 
            resources.ApplyResources(this.buttonExit, "buttonExit");
            this.buttonExit.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonExit.Name = "buttonExit";
            this.buttonExit.UseVisualStyleBackColor = true;
            // 
            // viewButton
            // 
            resources.ApplyResources(this.viewButton, "viewButton");
            this.viewButton.Name = "viewButton";
            this.viewButton.Tag = "view";
            this.viewButton.UseVisualStyleBackColor = true;
            this.viewButton.Click += new System.EventHandler(this.ViewButton_Click);
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // cmbProfileList
            // 
            this.cmbProfileList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbProfileList.FormattingEnabled = true;
            resources.ApplyResources(this.cmbProfileList, "cmbProfileList");
            this.cmbProfileList.Name = "cmbProfileList";
            this.cmbProfileList.SelectedValueChanged += new System.EventHandler(this.cmbProfileList_SelectedValueChanged);
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // FormEventViewer
            // 
            this.AcceptButton = this.viewButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonExit;
            this.Controls.Add(this.cmbProfileList);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.viewButton);
            this.Controls.Add(this.buttonExit);
            this.Controls.Add(this.cmbEventLogs);
            this.Controls.Add(this.cmbComputers);
            this.Controls.Add(this.numericalEndDate);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.numericalStartDate);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormEventViewer";
            this.Load += new System.EventHandler(this.FormEventViewer_Load);
            this.LocationChanged += new System.EventHandler(this.cmbEventLogs_DropDownClosed);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.DateTimePicker numericalStartDate;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.DateTimePicker numericalEndDate;
        private System.Windows.Forms.ComboBox cmbComputers;
        private System.Windows.Forms.ComboBox cmbEventLogs;
        private System.Windows.Forms.Button buttonExit;
        private System.Windows.Forms.Button viewButton;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.ComboBox cmbProfileList;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.ToolTip toolTip1;
    }
}
