/*
 * A fixed-size dialog that builds an SMS gateway mail address from a phone number and a provider
 * picked from PhoneProviders.Providers. The constructor lists the dictionary's keys and selects
 * the first. Apply closes with OK only when the phone text holds a digit; otherwise it shows an
 * error box. After OK, the caller reads MailAddress.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace EllaVan.ELMChangeReporterProvider
{
    public class SMSGateEditor : Form
    {
        #region Designer Code

        private System.ComponentModel.IContainer components = null;

        private ComboBox comboBoxProviders;
        private Button buttonApply;
        private Button buttonCancel;
        private Label labelEnterPhone;
        private Label labelSelectProvider;
        private EllaVanLib.CNumericTextBox textBoxPhone;

        private void InitializeComponent()
        {
            this.comboBoxProviders = new System.Windows.Forms.ComboBox();
            this.buttonApply = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.labelEnterPhone = new System.Windows.Forms.Label();
            this.labelSelectProvider = new System.Windows.Forms.Label();
            this.textBoxPhone = new EllaVanLib.CNumericTextBox();
            this.SuspendLayout();
            // 
            // comboBoxProviders
            // 
            this.comboBoxProviders.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxProviders.FormattingEnabled = true;
            this.comboBoxProviders.Location = new System.Drawing.Point(94, 37);
            this.comboBoxProviders.Name = "comboBoxProviders";
            this.comboBoxProviders.Size = new System.Drawing.Size(127, 21);
            this.comboBoxProviders.TabIndex = 1;
            // 
            // buttonApply
            // 
            this.buttonApply.Location = new System.Drawing.Point(65, 75);
            this.buttonApply.Name = "buttonApply";
            this.buttonApply.Size = new System.Drawing.Size(75, 23);
            this.buttonApply.TabIndex = 2;
            this.buttonApply.Text = "Apply";
            this.buttonApply.UseVisualStyleBackColor = true;
            this.buttonApply.Click += new System.EventHandler(this.buttonApply_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(146, 75);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 3;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // labelEnterPhone
            // 
            this.labelEnterPhone.AutoSize = true;
            this.labelEnterPhone.Location = new System.Drawing.Point(9, 14);
            this.labelEnterPhone.Name = "labelEnterPhone";
            this.labelEnterPhone.Size = new System.Drawing.Size(79, 13);
            this.labelEnterPhone.TabIndex = 4;
            this.labelEnterPhone.Text = "Enter the phone";
            // 
            // labelSelectProvider
            // 
            this.labelSelectProvider.AutoSize = true;
            this.labelSelectProvider.Location = new System.Drawing.Point(39, 40);
            this.labelSelectProvider.Name = "labelSelectProvider";
            this.labelSelectProvider.Size = new System.Drawing.Size(49, 13);
            this.labelSelectProvider.TabIndex = 5;
            this.labelSelectProvider.Text = "Provider:";
            // 
            // textBoxPhone
            // 
            this.textBoxPhone.Location = new System.Drawing.Point(94, 11);
            this.textBoxPhone.Name = "textBoxPhone";
            this.textBoxPhone.Size = new System.Drawing.Size(127, 20);
            this.textBoxPhone.TabIndex = 0;
            // 
            // SMSGateEditor
            // 
            this.AcceptButton = this.buttonApply;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(234, 110);
            this.Controls.Add(this.textBoxPhone);
            this.Controls.Add(this.labelSelectProvider);
            this.Controls.Add(this.labelEnterPhone);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonApply);
            this.Controls.Add(this.comboBoxProviders);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SMSGateEditor";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Edit SMS Address";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Constructor

        public SMSGateEditor()
        {
            InitializeComponent();

            foreach (string key in PhoneProviders.Providers.Keys)
                comboBoxProviders.Items.Add(key);

            // Selecting the first key makes comboBoxProviders.Text a valid dictionary key for
            // MailAddress; with no providers, Items[0] throws.
            comboBoxProviders.Text = comboBoxProviders.Items[0].ToString();
        }
        #endregion

        #region Properties

        public string MailAddress
        {
            get
            {
                string phone = RemovePhoneFormatting(textBoxPhone.Text);
                // For the text "(555) 010-0100" the digits give "5550100100", then "@" and the
                // value mapped to the selected key are appended.
                return string.Format("{0}@{1}", phone, PhoneProviders.Providers[comboBoxProviders.Text]);
            }
        }
        #endregion

        #region Event handlers

        private void buttonApply_Click(object sender, EventArgs e)
        {
            if (CanCloseForm())
            {
                // Setting DialogResult before Close makes ShowDialog return OK; Cancel gets its
                // result from the button's own DialogResult.
                DialogResult = DialogResult.OK;
                Close();
            }
            else
            {
                MessageBox.Show(Resources.PhoneInvalidFormat, Resources.InvalidDataTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        #endregion

        #region Local methods

        private string RemovePhoneFormatting(string phone)
        {
            List<char> buffer = new List<char>(phone.Length);

            foreach (char c in phone)
            {
                if (char.IsDigit(c)) buffer.Add(c);
            }

            return new string(buffer.ToArray());
        }

        private bool CanCloseForm()
        {
            // Text with no digits at all, such as "--", counts as empty and keeps the dialog open.
            return !string.IsNullOrEmpty(RemovePhoneFormatting(textBoxPhone.Text));
        }
        #endregion
    }
}
