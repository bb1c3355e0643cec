namespace EllaVan.ELMChangeReporterProvider.Wizard
{
	partial class NewRuleWizard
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
			this.SuspendLayout();
			// 
			// NewRuleWizard
			// 
			this.ClientSize = new System.Drawing.Size(500, 417);
			this.Name = "NewRuleWizard";
			this.Text = "New rule wizard";
			this.Title = "New rule wizard";
			this.ResumeLayout(false);
		}

		#endregion
	}
}
