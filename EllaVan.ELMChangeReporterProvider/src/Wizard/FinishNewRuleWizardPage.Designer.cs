namespace EllaVan.ELMChangeReporterProvider.Wizard
{
	partial class FinishNewRuleWizardPage
	{
		private System.ComponentModel.IContainer components = null;

		#region Component Designer generated code
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FinishNewRuleWizardPage));
			this.label3 = new System.Windows.Forms.Label();
			this.finishMessageTextBox = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(6, 284);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(161, 13);
			this.label3.TabIndex = 8;
			this.label3.Text = "Click Finish to close this wizard.";
			// 
			// finishMessageTextBox
			// 
			this.finishMessageTextBox.Location = new System.Drawing.Point(9, 25);
			this.finishMessageTextBox.Multiline = true;
			this.finishMessageTextBox.Name = "finishMessageTextBox";
			this.finishMessageTextBox.ReadOnly = true;
			this.finishMessageTextBox.Size = new System.Drawing.Size(486, 244);
			this.finishMessageTextBox.TabIndex = 10;
			this.finishMessageTextBox.Text = resources.GetString("finishMessageTextBox.Text");
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(6, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(42, 13);
			this.label1.TabIndex = 9;
			this.label1.Text = "Details:";
			// 
			// FinishNewRuleWizardPage
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.finishMessageTextBox);
			this.Controls.Add(this.label1);
			this.Name = "FinishNewRuleWizardPage";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TextBox finishMessageTextBox;
		private System.Windows.Forms.Label label1;


	}
}
