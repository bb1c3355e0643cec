using EllaVan.ChangeReporterProviderInterfaces;
using EllaVan.SQLChangeReporterProvider;
using System;
using System.Windows.Forms;

namespace EllaVan.SQLChangeReporterProvider.Forms
{
    partial class AdvancedDialog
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
            this.button1 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.radioButtonHTML = new System.Windows.Forms.CheckBox();
            this.checkBoxAttach = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // button1
            // 
            this.button1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button1.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button1.Location = new System.Drawing.Point(193, 117);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 101;
            this.button1.Text = "Close";
            this.button1.UseVisualStyleBackColor = true;
            // 
            // button2
            // 
            this.button2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button2.Location = new System.Drawing.Point(112, 117);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(75, 23);
            this.button2.TabIndex = 100;
            this.button2.Text = "Apply";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.button1_Click);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(12, 18);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(242, 13);
            this.label3.TabIndex = 1;
            this.label3.Text = "Specify how to import and format report files";
            // 
            // radioButtonHTML
            // 
            this.radioButtonHTML.AutoSize = true;
            this.radioButtonHTML.Location = new System.Drawing.Point(14, 52);
            this.radioButtonHTML.Name = "checkBox1";
            this.radioButtonHTML.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.radioButtonHTML.Size = new System.Drawing.Size(120, 17);
            this.radioButtonHTML.TabIndex = 10;
            this.radioButtonHTML.Text = "Format report as";
            this.radioButtonHTML.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.radioButtonHTML.UseVisualStyleBackColor = true;
            this.radioButtonHTML.CheckedChanged += new System.EventHandler(this.radioButtonHTML_CheckedChanged);
            // 
            // checkBoxAttach
            // 
            this.checkBoxAttach.AutoSize = true;
            this.checkBoxAttach.Enabled = false;
            this.checkBoxAttach.Location = new System.Drawing.Point(34, 80);
            this.checkBoxAttach.Name = "checkBox2";
            this.checkBoxAttach.Size = new System.Drawing.Size(145, 17);
            this.checkBoxAttach.TabIndex = 11;
            this.checkBoxAttach.Text = "Attach to email message";
            this.checkBoxAttach.UseVisualStyleBackColor = true;
            // 
            // AdvancedDialog
            // 
            this.AcceptButton = this.button2;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.button1;
            this.ClientSize = new System.Drawing.Size(280, 152);
            this.Controls.Add(this.radioButtonHTML);
            this.Controls.Add(this.checkBoxAttach);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.button1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Filter Settings";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Quick report settings";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.CheckBox radioButtonHTML;
        private System.Windows.Forms.CheckBox checkBoxAttach;
    }
}
