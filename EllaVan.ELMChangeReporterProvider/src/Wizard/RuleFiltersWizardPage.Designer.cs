using System.Windows.Forms;
using ELMLib.Forms;

namespace EllaVan.ELMChangeReporterProvider.Wizard
{
	partial class RuleFiltersWizardPage
	{
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.editTemplateButton = new System.Windows.Forms.Button();
			this.editFiltersUserControl1 = new EditFiltersUserControl();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(46, 405);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(155, 13);
			this.label1.TabIndex = 124;
			this.label1.Text = "To create a new E-mail template:";
			// 
			// editTemplateButton
			// 
			this.editTemplateButton.Location = new System.Drawing.Point(437, 395);
			this.editTemplateButton.Name = "editTemplateButton";
			this.editTemplateButton.Size = new System.Drawing.Size(75, 23);
			this.editTemplateButton.TabIndex = 123;
			this.editTemplateButton.Text = "Edit template";
			this.editTemplateButton.UseVisualStyleBackColor = true;
			this.editTemplateButton.Click += new System.EventHandler(
				(object sender, System.EventArgs e) =>
				{
					var templateEditor = new AlertTemplateEditor();
					templateEditor.TemplateSubject = m_rule.CustomTemplate.Subject;
					templateEditor.TemplateBody = m_rule.CustomTemplate.Body;

					if(templateEditor.ShowDialog() == System.Windows.Forms.DialogResult.OK)
					{
						m_rule.CustomTemplate.Subject = templateEditor.TemplateSubject;
						m_rule.CustomTemplate.Body = templateEditor.TemplateBody;
					}
				});
			// 
			// editFiltersUserControl1
			// 
			this.editFiltersUserControl1.Location = new System.Drawing.Point(4, 4);
			this.editFiltersUserControl1.Name = "editFiltersUserControl1";
			this.editFiltersUserControl1.Size = new System.Drawing.Size(518, 418);
			this.editFiltersUserControl1.TabIndex = 0;
			// 
			// RuleFiltersWizardPage
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.editTemplateButton);
			this.Controls.Add(this.editFiltersUserControl1);
			this.Name = "RuleFiltersWizardPage";
			this.Size = new System.Drawing.Size(514, 422);
			
			this.Load += new System.EventHandler(this._editFiltersUserControl_Load);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private EditFiltersUserControl editFiltersUserControl1;
		private Label label1;
		private Button editTemplateButton;
	}
}
