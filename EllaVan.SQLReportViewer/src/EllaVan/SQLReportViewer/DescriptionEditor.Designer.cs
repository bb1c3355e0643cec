namespace EllaVan.SQLReportViewer
{
  partial class DescriptionEditor
  {
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.cancelB = new System.Windows.Forms.Button();
      this.OKB = new System.Windows.Forms.Button();
      this.description = new System.Windows.Forms.TextBox();
      this.label1 = new System.Windows.Forms.Label();
      this.SuspendLayout();
      // 
      // cancelB
      // 
      this.cancelB.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.cancelB.Location = new System.Drawing.Point(362, 151);
      this.cancelB.Name = "cancelB";
      this.cancelB.Size = new System.Drawing.Size(75, 23);
      this.cancelB.TabIndex = 3;
      this.cancelB.Text = "Cancel";
      this.cancelB.UseVisualStyleBackColor = true;
      // 
      // OKB
      // 
      this.OKB.Location = new System.Drawing.Point(281, 150);
      this.OKB.Name = "OKB";
      this.OKB.Size = new System.Drawing.Size(75, 23);
      this.OKB.TabIndex = 2;
      this.OKB.Text = "OK";
      this.OKB.UseVisualStyleBackColor = true;
      this.OKB.Click += new System.EventHandler(this.OKB_Click);
      // 
      // description
      // 
      this.description.Location = new System.Drawing.Point(12, 25);
      this.description.MaxLength = 220;
      this.description.Multiline = true;
      this.description.Name = "description";
      this.description.Size = new System.Drawing.Size(425, 119);
      this.description.TabIndex = 1;
      this.description.KeyDown += new System.Windows.Forms.KeyEventHandler(this.description_KeyDown);
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.Location = new System.Drawing.Point(9, 9);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(158, 13);
      this.label1.TabIndex = 0;
      this.label1.Text = "Report Description or Comment:";
      // 
      // DescriptionEditor
      // 
      this.AcceptButton = this.OKB;
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this.cancelB;
      this.ClientSize = new System.Drawing.Size(449, 185);
      this.Controls.Add(this.label1);
      this.Controls.Add(this.description);
      this.Controls.Add(this.OKB);
      this.Controls.Add(this.cancelB);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.KeyPreview = true;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "DescriptionEditor";
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = "Edit Report Description";
      this.ResumeLayout(false);
      this.PerformLayout();

    }

    #endregion

    private System.Windows.Forms.Button cancelB;
    private System.Windows.Forms.Button OKB;
    public System.Windows.Forms.TextBox description;
    private System.Windows.Forms.Label label1;
  }
}
