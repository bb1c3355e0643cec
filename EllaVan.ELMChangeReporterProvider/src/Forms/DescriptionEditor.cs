/*
 * Modal dialog for entering a rule description; the caller reads the public DescriptionTextBox
 * after ShowDialog returns. Save sets OK and closes. The Cancel button, which is also the form's
 * CancelButton, returns Cancel through the DialogResult the designer sets on it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace EllaVan.ELMChangeReporterProvider.Forms
{
    public class DescriptionEditor : Form
    {
        private IContainer components = null;

        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Button buttonSave;
        /// <summary>
        /// Public so the caller can prefill the multiline text and read it back after the dialog
        /// closes.
        /// </summary>
        public System.Windows.Forms.TextBox DescriptionTextBox;
        private System.Windows.Forms.Label label1;

        /// <summary>
        /// The designer gives buttonSave no DialogResult, so this handler supplies OK, which
        /// ShowDialog then returns.
        /// </summary>
        private void buttonSave_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            Close();
        }

        #region IDisposable Members

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Windows Form Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonSave = new System.Windows.Forms.Button();
            this.DescriptionTextBox = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(362, 151);
            this.buttonCancel.Name = EllaVan.ELMChangeReporterProvider.Properties.strings.Cancel_button_idc_271;
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 3;
            this.buttonCancel.Text = EllaVan.ELMChangeReporterProvider.Properties.strings.CancelIDOK_1_idc_270;
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // buttonSave
            // 
            this.buttonSave.Location = new System.Drawing.Point(281, 151);
            this.buttonSave.Name = EllaVan.ELMChangeReporterProvider.Properties.strings.Save_button_idc_269;
            this.buttonSave.Size = new System.Drawing.Size(75, 23);
            this.buttonSave.TabIndex = 2;
            this.buttonSave.Text = EllaVan.ELMChangeReporterProvider.Properties.strings.Save_button1_idc_268;
            this.buttonSave.UseVisualStyleBackColor = true;
            this.buttonSave.Click += new System.EventHandler(this.buttonSave_Click);
            // 
            // DescriptionTextBox
            // 
            this.DescriptionTextBox.Location = new System.Drawing.Point(12, 25);
            this.DescriptionTextBox.Multiline = true;
            this.DescriptionTextBox.Name = EllaVan.ELMChangeReporterProvider.Properties.strings.DescriptionTextBox_idc_267;
            this.DescriptionTextBox.Size = new System.Drawing.Size(425, 120);
            this.DescriptionTextBox.TabIndex = 1;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(9, 9);
            this.label1.Name = EllaVan.ELMChangeReporterProvider.Properties.strings.label1_idc_188;
            this.label1.Size = new System.Drawing.Size(119, 13);
            this.label1.TabIndex = 3;
            this.label1.Text = EllaVan.ELMChangeReporterProvider.Properties.strings.Give_the_rule_descriptio_idc;
            // 
            // DescriptionEditor
            // 
            this.AcceptButton = this.buttonSave;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(449, 185);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.DescriptionTextBox);
            this.Controls.Add(this.buttonSave);
            this.Controls.Add(this.buttonCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = EllaVan.ELMChangeReporterProvider.Properties.strings.DescriptionEditor_idc_273;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = EllaVan.ELMChangeReporterProvider.Properties.strings.IncludeDescriptionEditor_idc_272;
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
