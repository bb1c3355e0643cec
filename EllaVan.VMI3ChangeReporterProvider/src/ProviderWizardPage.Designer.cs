namespace EllaVan.VMI3ChangeReporterProvider
{
    partial class ProviderWizardPage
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
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.mailRecipientsUserControl1 = new EllaVan.ChangeReporterProviderInterfaces.MailRecipientsUserControl();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.tbUPass = new System.Windows.Forms.TextBox();
            this.tbUName = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.tbConfPass = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // mailRecipientsUserControl1
            // 
            this.mailRecipientsUserControl1.BackColor = System.Drawing.SystemColors.Control;
            this.mailRecipientsUserControl1.Location = new System.Drawing.Point(6, 17);
            this.mailRecipientsUserControl1.Name = "mailRecipientsUserControl1";
            this.mailRecipientsUserControl1.Size = new System.Drawing.Size(491, 201);
            this.mailRecipientsUserControl1.TabIndex = 1;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(3, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(287, 13);
            this.label2.TabIndex = 0;
            this.label2.Text = "Please specify recipients of VMware audit reports";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(61, 279);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(58, 13);
            this.label1.TabIndex = 8;
            this.label1.Text = "User name";
            // 
            // tbUPass
            // 
            this.tbUPass.Location = new System.Drawing.Point(168, 301);
            this.tbUPass.Name = "tbUPass";
            this.tbUPass.Size = new System.Drawing.Size(242, 20);
            this.tbUPass.TabIndex = 4;
            this.tbUPass.UseSystemPasswordChar = true;
            // 
            // tbUName
            // 
            this.tbUName.Location = new System.Drawing.Point(168, 272);
            this.tbUName.Name = "tbUName";
            this.tbUName.Size = new System.Drawing.Size(242, 20);
            this.tbUName.TabIndex = 3;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(61, 308);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(53, 13);
            this.label4.TabIndex = 7;
            this.label4.Text = "Password";
            // 
            // label6
            // 
            this.label6.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.label6.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label6.Location = new System.Drawing.Point(116, 222);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(381, 2);
            this.label6.TabIndex = 9;
            this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(61, 334);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(90, 13);
            this.label5.TabIndex = 6;
            this.label5.Text = "Confirm password";
            // 
            // tbConfPass
            // 
            this.tbConfPass.Location = new System.Drawing.Point(168, 327);
            this.tbConfPass.Name = "tbConfPass";
            this.tbConfPass.PasswordChar = '*';
            this.tbConfPass.Size = new System.Drawing.Size(242, 20);
            this.tbConfPass.TabIndex = 5;
            this.tbConfPass.UseSystemPasswordChar = true;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label7.Location = new System.Drawing.Point(3, 215);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(119, 13);
            this.label7.TabIndex = 2;
            this.label7.Text = "VMware Credentials";
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(21, 233);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(448, 29);
            this.label3.TabIndex = 10;
            this.label3.Text = "Specify user name and password to connect to managed VMware instance. This is usu" +
                "ally a Windows domain account for Virtual Center or a local server account for E" +
                "SX server";
            // 
            // ProviderWizardPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.tbConfPass);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.tbUName);
            this.Controls.Add(this.tbUPass);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.mailRecipientsUserControl1);
            this.Controls.Add(this.label2);
            this.Name = "ProviderWizardPage";
            this.Size = new System.Drawing.Size(500, 363);
            this.Load += new System.EventHandler(this.ProviderWizardPage_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private EllaVan.ChangeReporterProviderInterfaces.MailRecipientsUserControl mailRecipientsUserControl1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox tbUPass;
        private System.Windows.Forms.TextBox tbUName;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TextBox tbConfPass;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label3;
    }
}
