namespace EllaVan.FSChangeReporterProvider
{
    using FSCRLib;
    using EllaVanLib.Controls;
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    public class AdvancedDialog : Form
    {
        private IContainer components = null;
        private CheckBox cb_ShadowCopy;
        private CheckBox cbDCAgent;
        private Label label2;
        private PictureBox pbCaption;
        private Button btnOk;
        private Button btnCancel;
        private CheckBox cb_SynchronousProcessing;
        private Label label1;
        private HelpIcon helpIcon1;
        private CheckBox cbSeparateETLReport;
        private bool _bdcAgent;
        private bool _ShadowCopy;
        private EmailReportDisposition _Disp;
        private CTaskInfo.ProcessingMode _ProcMode = CTaskInfo.ProcessingMode.PM_ASYNCHRONOUS;

        public AdvancedDialog()
        {
            this.InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager manager = new ComponentResourceManager(typeof(AdvancedDialog));
            this.cb_ShadowCopy = new CheckBox();
            this.cbDCAgent = new CheckBox();
            this.label2 = new Label();
            this.pbCaption = new PictureBox();
            this.btnOk = new Button();
            this.btnCancel = new Button();
            this.cb_SynchronousProcessing = new CheckBox();
            this.label1 = new Label();
            this.helpIcon1 = new HelpIcon();
            this.cbSeparateETLReport = new CheckBox();
            ((ISupportInitialize) this.pbCaption).BeginInit();
            base.SuspendLayout();
            this.cb_ShadowCopy.AutoSize = true;
            this.cb_ShadowCopy.Location = new Point(12, 0x6f);
            this.cb_ShadowCopy.Name = EncodedStrings.DecodeString(-606309134);
            this.cb_ShadowCopy.Size = new Size(0x192, 0x11);
            this.cb_ShadowCopy.TabIndex = 2;
            this.cb_ShadowCopy.Text = EncodedStrings.DecodeString(-606309178);
            this.cb_ShadowCopy.UseVisualStyleBackColor = true;
            this.cb_ShadowCopy.CheckedChanged += new EventHandler(this.shadowCopyCheckBox_CheckedChanged);
            this.cbDCAgent.AutoSize = true;
            this.cbDCAgent.Checked = true;
            this.cbDCAgent.CheckState = CheckState.Checked;
            this.cbDCAgent.Location = new Point(12, 0x31);
            this.cbDCAgent.Name = EncodedStrings.DecodeString(-606309062);
            this.cbDCAgent.Size = new Size(0xbf, 0x11);
            this.cbDCAgent.TabIndex = 1;
            this.cbDCAgent.Text = EncodedStrings.DecodeString(-606309111);
            this.cbDCAgent.UseVisualStyleBackColor = true;
            this.cbDCAgent.CheckedChanged += new EventHandler(this.cbDCAgent_CheckedChanged);
            this.label2.AutoSize = true;
            this.label2.Location = new Point(50, 0x13);
            this.label2.Name = EncodedStrings.DecodeString(-606311036);
            this.label2.Size = new Size(0xea, 13);
            this.label2.TabIndex = 0;
            this.label2.Text = EncodedStrings.DecodeString(-606307351);
            this.pbCaption.Image = (Image) BitmapResources.ResourceBitmap02();
            this.pbCaption.Location = new Point(12, 9);
            this.pbCaption.Name = EncodedStrings.DecodeString(-606312677);
            this.pbCaption.Size = new Size(0x20, 0x20);
            this.pbCaption.SizeMode = PictureBoxSizeMode.AutoSize;
            this.pbCaption.TabIndex = 0x76;
            this.pbCaption.TabStop = false;
            this.btnOk.Location = new Point(0x153, 0x9d);
            this.btnOk.Name = EncodedStrings.DecodeString(-606307362);
            this.btnOk.Size = new Size(0x4b, 0x17);
            this.btnOk.TabIndex = 3;
            this.btnOk.Text = EncodedStrings.DecodeString(-606307414);
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new EventHandler(this.btnOk_click);
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(0x1ac, 0x9d);
            this.btnCancel.Name = EncodedStrings.DecodeString(-606307405);
            this.btnCancel.Size = new Size(0x4b, 0x17);
            this.btnCancel.TabIndex = 4;
            this.btnCancel.Text = EncodedStrings.DecodeString(-606307453);
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
            this.cb_SynchronousProcessing.AutoSize = true;
            this.cb_SynchronousProcessing.CheckAlign = ContentAlignment.TopLeft;
            this.cb_SynchronousProcessing.Location = new Point(12, 0x48);
            this.cb_SynchronousProcessing.Name = EncodedStrings.DecodeString(-606307440);
            this.cb_SynchronousProcessing.Size = new Size(0x9b, 0x11);
            this.cb_SynchronousProcessing.TabIndex = 0x77;
            this.cb_SynchronousProcessing.Text = AppResources.ResourceString05();
            this.cb_SynchronousProcessing.UseVisualStyleBackColor = true;
            this.cb_SynchronousProcessing.CheckedChanged += new EventHandler(this.cb_SynchronousProcessing_CheckedChanged);
            this.label1.AutoSize = true;
            this.label1.Location = new Point(0x1d, 0x5c);
            this.label1.Name = EncodedStrings.DecodeString(-606308475);
            this.label1.Size = new Size(0x1dc, 13);
            this.label1.TabIndex = 120;
            this.label1.Text = EncodedStrings.DecodeString(-606308455);
            this.helpIcon1.Image = (Image) manager.GetObject(EncodedStrings.DecodeString(-606308606));
            this.helpIcon1.Location = new Point(0xc7, 0x32);
            this.helpIcon1.Name = EncodedStrings.DecodeString(-606308584);
            this.helpIcon1.Size = new Size(0x10, 0x10);
            this.helpIcon1.TabIndex = 0x79;
            this.helpIcon1.ToolTipText = manager.GetString(EncodedStrings.DecodeString(-606308632));
            this.cbSeparateETLReport.AutoSize = true;
            this.cbSeparateETLReport.Location = new Point(12, 0x86);
            this.cbSeparateETLReport.Name = EncodedStrings.DecodeString(-606308668);
            this.cbSeparateETLReport.RightToLeft = RightToLeft.No;
            this.cbSeparateETLReport.Size = new Size(200, 0x11);
            this.cbSeparateETLReport.TabIndex = 0x7a;
            this.cbSeparateETLReport.Text = EncodedStrings.DecodeString(-606308655);
            this.cbSeparateETLReport.TextAlign = ContentAlignment.MiddleCenter;
            this.cbSeparateETLReport.UseVisualStyleBackColor = true;
            base.AcceptButton = this.btnOk;
            base.AutoScaleDimensions = new SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.CancelButton = this.btnCancel;
            base.ClientSize = new Size(0x203, 0xbd);
            base.Controls.Add(this.cbSeparateETLReport);
            base.Controls.Add(this.helpIcon1);
            base.Controls.Add(this.label1);
            base.Controls.Add(this.cb_SynchronousProcessing);
            base.Controls.Add(this.btnCancel);
            base.Controls.Add(this.btnOk);
            base.Controls.Add(this.pbCaption);
            base.Controls.Add(this.label2);
            base.Controls.Add(this.cb_ShadowCopy);
            base.Controls.Add(this.cbDCAgent);
            base.FormBorderStyle = FormBorderStyle.FixedDialog;
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = EncodedStrings.DecodeString(-606307486);
            base.ShowInTaskbar = false;
            base.SizeGripStyle = SizeGripStyle.Hide;
            base.StartPosition = FormStartPosition.CenterParent;
            this.Text = EncodedStrings.DecodeString(-606307465);
            ((ISupportInitialize) this.pbCaption).EndInit();
            base.ResumeLayout(false);
            base.PerformLayout();
        }

        public bool Agent
        {
            get
            {
                return this._bdcAgent;
            }
            set
            {
                this._bdcAgent = value;
                this.cbDCAgent.Checked = value;
            }
        }

        public bool ShadowCopy
        {
            get
            {
                return this._ShadowCopy;
            }
            set
            {
                this._ShadowCopy = value;
                this.cb_ShadowCopy.Checked = value;
            }
        }

        public CTaskInfo.ProcessingMode ProcMode
        {
            get
            {
                return this._ProcMode;
            }
            set
            {
                this._ProcMode = value;
                this.cb_SynchronousProcessing.Checked = value == CTaskInfo.ProcessingMode.PM_SYNCHRONOUS;
            }
        }

        public EmailReportDisposition ReportDisposition
        {
            get
            {
                return this._Disp;
            }
            set
            {
                this._Disp = value;
                this.cbSeparateETLReport.Checked = value == EmailReportDisposition.ERD_ETLReport;
            }
        }

        private void shadowCopyCheckBox_CheckedChanged(object sender, EventArgs e)
        {
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.cbDCAgent.Checked = this._bdcAgent;
            this.cb_ShadowCopy.Checked = this._ShadowCopy;
            this.cb_SynchronousProcessing.Checked = this._ProcMode == CTaskInfo.ProcessingMode.PM_SYNCHRONOUS;
            this.cbSeparateETLReport.Checked = this._Disp == EmailReportDisposition.ERD_ETLReport;
            base.DialogResult = DialogResult.Cancel;
        }

        private void btnOk_click(object sender, EventArgs e)
        {
            this._ShadowCopy = this.cb_ShadowCopy.Checked;
            this._bdcAgent = this.cbDCAgent.Checked;
            this._ProcMode = this.cb_SynchronousProcessing.Checked ? CTaskInfo.ProcessingMode.PM_SYNCHRONOUS : CTaskInfo.ProcessingMode.PM_ASYNCHRONOUS;
            this._Disp = this.cbSeparateETLReport.Checked ? EmailReportDisposition.ERD_ETLReport : EmailReportDisposition.ERD_regular;
            base.DialogResult = DialogResult.OK;
        }

        public void FreeVersion_DisableControls()
        {
            this.cb_ShadowCopy.Enabled = false;
            this.cb_SynchronousProcessing.Enabled = false;
        }

        private void cb_SynchronousProcessing_CheckedChanged(object sender, EventArgs e)
        {
        }

        private void cbDCAgent_CheckedChanged(object sender, EventArgs e)
        {
        }
    }
}
