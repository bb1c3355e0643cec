/*
 * Shows audit warnings in a read-only rich text box on a fixed dialog, and the constructor used
 * decides what goes in it. One constructor shows text from an IHelpSource. One builds object-level
 * warnings from an AuditOblectLevelSettings result and two section titles. One builds connection
 * and parameter warnings from a configuration server check. Each constructor calls
 * InitializeComponent first, because the controls it creates are written right after, and makes
 * the close button the CancelButton so Escape closes the dialog.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics;
using Ellavan.ADA.Common.Configurations;
using static Ellavan.ADA.Common.Exchange2010.AALChecker;
using Ellavan.ADA.Common.Audit;
using System.Linq;

public sealed class AuditResultsForm : Form
{
    private System.Windows.Forms.RichTextBox textBoxWarnings;
    private System.Windows.Forms.Button buttonCloseWizardResult;

    /// <summary>
    /// Result for settings at the Object level.
    /// </summary>
    AuditOblectLevelSettings auditObjectLevelSettings = null;

    /// <summary>
    /// Defines whether audit settings are checked at the root level.
    /// </summary>
    bool isAuditSettings = false;

    /// <summary>
    /// Title for configuration and schema partition warnings.
    /// </summary>
    string titleCSSData = String.Empty;

    /// <summary>
    /// Title for domain partition warnings.
    /// </summary>
    string titleADDataCollection = String.Empty;

    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Replaces the designer's default text with the help source's text, and uses titleFormat as
    /// the caption.
    /// </summary>
    public AuditResultsForm(IHelpSource path, string titleFormat)
    {
        InitializeComponent();

        Text = titleFormat;
        
        CancelButton = buttonCloseWizardResult;
        
        textBoxWarnings.Text = path.GetHelpText();
    }

    /// <summary>
    /// Constructor for Object level audit wizard
    /// </summary>
    /// <param name="auditObjectLevelSettings"></param>
    /// <param name="isAuditSettingsAtTheRootLevel"></param>
    /// <param name="titleErrorFIle"></param>
    /// <param name="titleFormat"></param>
    /// <param name="titleFromSettings"></param>
    public AuditResultsForm(Ellavan.ADA.Common.Audit.AuditOblectLevelSettings auditObjectLevelSettings, bool isAuditSettingsAtTheRootLevel, string titleErrorFIle, string titleFormat, string titleFromSettings)
    {
        InitializeComponent();

        isAuditSettings = isAuditSettingsAtTheRootLevel;
        // The titleErrorFIle argument becomes the domain section title and titleFormat becomes the
        // configuration and schema title, while the caption comes from titleFromSettings.
        titleADDataCollection = titleErrorFIle;
        titleCSSData = titleFormat;
        this.auditObjectLevelSettings = auditObjectLevelSettings;
        this.Text = titleFromSettings;

        CancelButton = buttonCloseWizardResult;

        // Must run after the fields above are set, since it reads every one of them.
        RichTextBoxObjectLevelWarningsShow();
    }


    /// <summary>
    /// Constructor for the form: "Configuration server connection results"
    /// </summary>
    /// <param name="configServerIsConnected"></param>
    /// <param name="catalogs"></param>
    /// <param name="dictAALParamels"></param>
    /// <param name="dictAALDataErrorsWarnings"></param>
    public AuditResultsForm(bool configServerIsConnected, List<ServerCatalog> catalogs, Dictionary<string, List<AALParamConfig>> dictAALParamels, Dictionary<string, string> dictAALDataErrorsWarnings)
    {
        InitializeComponent();

        Icon = MessageTexts.aqs();

        Text = Messages.GetMessage059();

        CancelButton = buttonCloseWizardResult;

        fillingConfigurationAndSchemaWarnings(configServerIsConnected, catalogs, dictAALParamels, dictAALDataErrorsWarnings);
    }

    private void RichTextBoxObjectLevelWarningsShow()
    {
        // Clearing first removes the designer's default help text, so when no check fails the box
        // stays empty and the GetMessage029 text is not shown.
        textBoxWarnings.Text = string.Empty;

        bool  isWarnings = false;
        
        string resultStr = string.Empty;

        bool configurationWarnings = !auditObjectLevelSettings.IsRightConfigurationSettings;
        
        bool schemaWarinings = !auditObjectLevelSettings.IsRightSchemaSettings;
        
        bool domainWarnings = !auditObjectLevelSettings.IsRightDomainSettings;

        // At root level the warnings are listed with no section titles; otherwise domain lines go
        // under titleADDataCollection and configuration or schema lines under titleCSSData.
        if (isAuditSettings)
        {
            if (domainWarnings) 
            {
                isWarnings = true;

                // Plain assignment works here because resultStr is still empty at this point.
                resultStr = MessageTexts.axd() + Environment.NewLine;
            }

            if (configurationWarnings)
            {
                isWarnings = true;
                resultStr += MessageTexts.axc() + Environment.NewLine;
            }

            if (schemaWarinings)
            {
                isWarnings = true;
                resultStr += MessageTexts.axe() + Environment.NewLine;
            }

            resultStr += Environment.NewLine + Messages.GetMessage029();

            if (isWarnings)
            {
                textBoxWarnings.Text = resultStr;
            }
        }
        else
        {
            if (domainWarnings)
            {
                isWarnings = true;

                resultStr = titleADDataCollection + Environment.NewLine;

                resultStr += MessageTexts.axd() + Environment.NewLine;
            }

            // One title covers both configuration and schema; for example, if only the schema is
            // wrong the text is titleCSSData, then the axe() text, then a blank line and the
            // GetMessage029 text.
            if (configurationWarnings || schemaWarinings)
            {
                resultStr += titleCSSData + Environment.NewLine;
            }

            if (configurationWarnings)
            {
                isWarnings = true;
                resultStr += MessageTexts.axc() + Environment.NewLine;
            }

            if (schemaWarinings)
            {
                isWarnings = true;
                resultStr += MessageTexts.axe() + Environment.NewLine;
            }

            resultStr += Environment.NewLine + Messages.GetMessage029();

            if (isWarnings)
            {
                textBoxWarnings.Text = resultStr;
            }
        }
    }

    /// <summary>
    /// Define type of message in Configuration Server Configuration form
    /// if errors arised.
    /// </summary>
    private void fillingConfigurationAndSchemaWarnings(bool configServerIsConnected, List<ServerCatalog> catalogs, Dictionary<string, List<AALParamConfig>> dictAALParamels, Dictionary<string, string> dictAALDataErrorsWarnings)
    {
        AALBaseDataFormatter formatter;

        textBoxWarnings.Text = string.Empty;

        string error = string.Empty;

        // When the server is not connected only the axk() text is shown, and catalogs and both
        // dictionaries are never read.
        bool config = !configServerIsConnected;
        
        if (config)
        {
            //Error in connect to configuration server
            error += MessageTexts.axk();
        }
        else
        {
            bool noCatalogs = catalogs.Count == 0;
            
            // With no catalogs only the axb() text is shown, and the AAL dictionaries are skipped.
            if (noCatalogs)
            {
                error = error + MessageTexts.axb() + Environment.NewLine;
            }
            else
            {
                // Each instance adds one block from GetMessage038, with the instance name as {0},
                // a newline as {1} and its error text as {2}.
                foreach (KeyValuePair<string, string> dict in dictAALDataErrorsWarnings)
                {
                    string instanceName = dict.Key;
                    
                    error += string.Format(Messages.GetMessage038(), instanceName, Environment.NewLine, dict.Value);
                }

                formatter = new AALBaseDataFormatter(new AALAuditWizardWarningBuilder());

                // The formatter's warnings for the parameter dictionary are joined with newlines
                // and added after the per-instance blocks.
                error += string.Join(Environment.NewLine, formatter.FormatStringWarnings(dictAALParamels).ToArray());
            }
        }

        // Only one leading newline is removed: text that starts with two newlines still starts
        // with one afterwards.
        bool startsWithNewLine = error.StartsWith(Environment.NewLine);

        if (startsWithNewLine)
        {
            error = error.Substring(Environment.NewLine.Length);
        }

        // Unlike the object-level path, the closing message is always added here, even when no
        // warning text came before it.
        error = error + Environment.NewLine + Messages.GetMessage029();

        textBoxWarnings.Text = error;
        
        // Update makes the box repaint its invalidated area at once instead of waiting for the
        // message loop.
        textBoxWarnings.Update();
    }

    private void buttonCloseWizardResult_Click(object sender, EventArgs e)
    {
        Close();
    }

    private void textBoxWarnings_LinkClicked(object sender, LinkClickedEventArgs e)
    {
        // The clicked link text goes straight to Process.Start, which opens it with the shell's
        // default handler.
        Process.Start(e.LinkText);
    }

    protected override void Dispose(bool disposing)
    {
        // Designer components are released only on explicit disposal, not from the finalizer path.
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
        this.textBoxWarnings = new System.Windows.Forms.RichTextBox();
        this.buttonCloseWizardResult = new System.Windows.Forms.Button();
        this.SuspendLayout();
        // 
        // textBoxWarnings
        // 
        this.textBoxWarnings.Location = new System.Drawing.Point(12, 12);
        this.textBoxWarnings.Name = "textBoxWarnings";
        this.textBoxWarnings.ReadOnly = true;
        this.textBoxWarnings.Size = new System.Drawing.Size(441, 362);
        this.textBoxWarnings.TabIndex = 0;
        this.textBoxWarnings.TabStop = false;
        this.textBoxWarnings.Text = HelpTexts.bch();
        this.textBoxWarnings.LinkClicked += new System.Windows.Forms.LinkClickedEventHandler(this.textBoxWarnings_LinkClicked);
        // 
        // buttonCloseWizardResult
        // 
        this.buttonCloseWizardResult.Location = new System.Drawing.Point(378, 383);
        this.buttonCloseWizardResult.Name = "buttonCloseWizardResult";
        this.buttonCloseWizardResult.Size = new System.Drawing.Size(75, 23);
        this.buttonCloseWizardResult.TabIndex = 1;
        this.buttonCloseWizardResult.Text = "Close";
        this.buttonCloseWizardResult.UseVisualStyleBackColor = true;
        this.buttonCloseWizardResult.Click += new System.EventHandler(this.buttonCloseWizardResult_Click);
        // 
        // WarningsForm
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size(465, 414);
        this.Controls.Add(this.buttonCloseWizardResult);
        this.Controls.Add(this.textBoxWarnings);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "WarningsForm";
        this.ShowIcon = false;
        this.ShowInTaskbar = false;
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        this.ResumeLayout(false);

    }

    #endregion
}
