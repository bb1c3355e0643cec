namespace EllaVan.SQLReportViewer.Reports
  {
  partial class NavigationLinkParametersForm
    {
    private System.ComponentModel.IContainer components = null;

    protected override void Dispose( bool disposing )
      {
      if( disposing && ( components != null ) )
        {
        components.Dispose();
        }
      base.Dispose( disposing );
      }

    private void InitializeComponent()
      {
      this.lblInfo = new System.Windows.Forms.Label();
      this.lblHoriiontalLine = new System.Windows.Forms.Label();
      this.btnOk = new System.Windows.Forms.Button();
      this.btnCancel = new System.Windows.Forms.Button();
      this.lblSqlReport = new System.Windows.Forms.Label();
      this.txbSqlReportValue = new System.Windows.Forms.TextBox();
      this._rbGreen = new System.Windows.Forms.RadioButton();
      this._rbBlack = new System.Windows.Forms.RadioButton();
      this._rbRed = new System.Windows.Forms.RadioButton();
      this.lblTrackingSolution_Rejected_NotSet_Approved = new System.Windows.Forms.Label();
      this.lblTrackingSolution_Rejected_Approved = new System.Windows.Forms.Label();
      this.lblTrackingSolution_Approved = new System.Windows.Forms.Label();
      this.SuspendLayout();
      // 
      // lblInfo
      // 
      this.lblInfo.Font = new System.Drawing.Font( "Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 204 ) ) );
      this.lblInfo.Location = new System.Drawing.Point( 9, 9 );
      this.lblInfo.Name = "lblInfo";
      this.lblInfo.Size = new System.Drawing.Size( 354, 46 );
      this.lblInfo.TabIndex = 0;
      this.lblInfo.Text = "Change DocuSign Tracking Solution State";
      // 
      // lblHoriiontalLine
      // 
      this.lblHoriiontalLine.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right ) ) );
      this.lblHoriiontalLine.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
      this.lblHoriiontalLine.Location = new System.Drawing.Point( 15, 289 );
      this.lblHoriiontalLine.MinimumSize = new System.Drawing.Size( 0, 2 );
      this.lblHoriiontalLine.Name = "lblHoriiontalLine";
      this.lblHoriiontalLine.Size = new System.Drawing.Size( 364, 2 );
      this.lblHoriiontalLine.TabIndex = 21;
      // 
      // btnOk
      // 
      this.btnOk.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right ) ) );
      this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.btnOk.Font = new System.Drawing.Font( "Microsoft Sans Serif", 9F );
      this.btnOk.Location = new System.Drawing.Point( 223, 300 );
      this.btnOk.Name = "btnOk";
      this.btnOk.Size = new System.Drawing.Size( 75, 23 );
      this.btnOk.TabIndex = 5;
      this.btnOk.Text = "OK";
      this.btnOk.UseVisualStyleBackColor = true;      
      this.btnOk.Click += new System.EventHandler( this.btnOk_Click );
      // 
      // btnCancel
      // 
      this.btnCancel.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right ) ) );
      this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.btnCancel.Font = new System.Drawing.Font( "Microsoft Sans Serif", 9F );
      this.btnCancel.Location = new System.Drawing.Point( 304, 300 );
      this.btnCancel.Name = "btnCancel";
      this.btnCancel.Size = new System.Drawing.Size( 75, 23 );
      this.btnCancel.TabIndex = 6;
      this.btnCancel.Text = "Cancel";
      this.btnCancel.UseVisualStyleBackColor = true;
      // 
      // lblSqlReport
      // 
      this.lblSqlReport.AutoSize = true;
      this.lblSqlReport.Font = new System.Drawing.Font( "Microsoft Sans Serif", 9F );
      this.lblSqlReport.Location = new System.Drawing.Point( 9, 182 );
      this.lblSqlReport.Name = "lblSqlReport";
      this.lblSqlReport.Size = new System.Drawing.Size( 48, 15 );
      this.lblSqlReport.TabIndex = 24;
      this.lblSqlReport.Text = "Custom SQL Report:";
      // 
      // txbSqlReportValue
      // 
      this.txbSqlReportValue.AcceptsReturn = true;
      this.txbSqlReportValue.Location = new System.Drawing.Point( 12, 200 );
      this.txbSqlReportValue.Multiline = true;
      this.txbSqlReportValue.Name = "txbSqlReportValue";
      this.txbSqlReportValue.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
      this.txbSqlReportValue.Size = new System.Drawing.Size( 360, 75 );
      this.txbSqlReportValue.TabIndex = 4;
      // 
      // _rbGreen
      // 
      this._rbGreen.AutoSize = true;
      this._rbGreen.Checked = true;
      this._rbGreen.Font = new System.Drawing.Font( "Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ( (byte)( 204 ) ) );
      this._rbGreen.Location = new System.Drawing.Point( 12, 36 );
      this._rbGreen.Name = "_rbGreen";
      this._rbGreen.Size = new System.Drawing.Size( 51, 19 );
      this._rbGreen.TabIndex = 1;
      this._rbGreen.TabStop = true;
      this._rbGreen.Text = "Green";
      this._rbGreen.UseVisualStyleBackColor = true;
      // 
      // _rbBlack
      // 
      this._rbBlack.AutoSize = true;
      this._rbBlack.Font = new System.Drawing.Font( "Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ( (byte)( 204 ) ) );
      this._rbBlack.Location = new System.Drawing.Point( 12, 83 );
      this._rbBlack.Name = "_rbBlack";
      this._rbBlack.Size = new System.Drawing.Size( 81, 19 );
      this._rbBlack.TabIndex = 2;
      this._rbBlack.Text = "Undefined";
      this._rbBlack.UseVisualStyleBackColor = true;
      // 
      // _rbRed
      // 
      this._rbRed.AutoSize = true;
      this._rbRed.Font = new System.Drawing.Font( "Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ( (byte)( 204 ) ) );
      this._rbRed.Location = new System.Drawing.Point( 12, 130 );
      this._rbRed.Name = "_rbRed";
      this._rbRed.Size = new System.Drawing.Size( 76, 19 );
      this._rbRed.TabIndex = 3;
      this._rbRed.Text = "Rejected";
      this._rbRed.UseVisualStyleBackColor = true;
      // 
      // lblTrackingSolution_Rejected_NotSet_Approved
      // 
      this.lblTrackingSolution_Rejected_NotSet_Approved.AutoSize = true;
      this.lblTrackingSolution_Rejected_NotSet_Approved.Font = new System.Drawing.Font( "Microsoft Sans Serif", 9F );
      this.lblTrackingSolution_Rejected_NotSet_Approved.Location = new System.Drawing.Point( 29, 56 );
      this.lblTrackingSolution_Rejected_NotSet_Approved.Name = "lblTrackingSolution_Rejected_NotSet_Approved";
      this.lblTrackingSolution_Rejected_NotSet_Approved.Size = new System.Drawing.Size( 249, 15 );
      this.lblTrackingSolution_Rejected_NotSet_Approved.TabIndex = 30;
      this.lblTrackingSolution_Rejected_NotSet_Approved.Text = "Tracking Solution is Green (Document pending approval)";
      // 
      // lblTrackingSolution_Rejected_Approved
      // 
      this.lblTrackingSolution_Rejected_Approved.AutoSize = true;
      this.lblTrackingSolution_Rejected_Approved.Font = new System.Drawing.Font( "Microsoft Sans Serif", 9F );
      this.lblTrackingSolution_Rejected_Approved.Location = new System.Drawing.Point( 29, 103 );
      this.lblTrackingSolution_Rejected_Approved.Name = "lblTrackingSolution_Rejected_Approved";
      this.lblTrackingSolution_Rejected_Approved.Size = new System.Drawing.Size( 175, 15 );
      this.lblTrackingSolution_Rejected_Approved.TabIndex = 31;
      this.lblTrackingSolution_Rejected_Approved.Text = "Tracking Solution is Undefined";
      // 
      // lblTrackingSolution_Approved
      // 
      this.lblTrackingSolution_Approved.AutoSize = true;
      this.lblTrackingSolution_Approved.Font = new System.Drawing.Font( "Microsoft Sans Serif", 9F );
      this.lblTrackingSolution_Approved.Location = new System.Drawing.Point( 29, 150 );
      this.lblTrackingSolution_Approved.Name = "lblTrackingSolution_Approved";
      this.lblTrackingSolution_Approved.Size = new System.Drawing.Size( 294, 15 );
      this.lblTrackingSolution_Approved.TabIndex = 32;
      this.lblTrackingSolution_Approved.Text = "Tracking Solution is Rejected (Document has been rejected)";
      // 
      // NavigationLinkParametersForm
      // 
      this.AcceptButton = this.btnOk;
      this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this.btnCancel;
      this.ClientSize = new System.Drawing.Size( 384, 335 );
      this.Controls.Add( this.lblTrackingSolution_Approved );
      this.Controls.Add( this.lblTrackingSolution_Rejected_Approved );
      this.Controls.Add( this.lblTrackingSolution_Rejected_NotSet_Approved );
      this.Controls.Add( this._rbRed );
      this.Controls.Add( this._rbBlack );
      this.Controls.Add( this._rbGreen );
      this.Controls.Add( this.txbSqlReportValue );
      this.Controls.Add( this.lblSqlReport );
      this.Controls.Add( this.lblHoriiontalLine );
      this.Controls.Add( this.btnCancel );
      this.Controls.Add( this.btnOk );
      this.Controls.Add( this.lblInfo );
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "NavigationLinkParametersForm";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = "Configure Navigation Link Parameters";
      this.ResumeLayout( false );
      this.PerformLayout();
      }

    private System.Windows.Forms.Label lblInfo;
    private System.Windows.Forms.Label lblHoriiontalLine;
    private System.Windows.Forms.Button btnOk;
    private System.Windows.Forms.Button btnCancel;
    private System.Windows.Forms.Label lblSqlReport;
    private System.Windows.Forms.TextBox txbSqlReportValue;
    private System.Windows.Forms.RadioButton _rbGreen;
    private System.Windows.Forms.RadioButton _rbBlack;
    private System.Windows.Forms.RadioButton _rbRed;
    private System.Windows.Forms.Label lblTrackingSolution_Rejected_NotSet_Approved;
    private System.Windows.Forms.Label lblTrackingSolution_Rejected_Approved;
    private System.Windows.Forms.Label lblTrackingSolution_Approved;
    }
  }
