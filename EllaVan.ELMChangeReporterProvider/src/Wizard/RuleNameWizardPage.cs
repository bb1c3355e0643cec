/*
 * Wizard page where the user edits a rule's name, description, enabled flag and alerts-per-message
 * count. OnActivated loads the rule's values into the controls. OnNext writes them back through
 * UpdateRuleData, but only after checking the typed name, case-insensitively, against the supplied
 * list of existing names. The Next button is enabled only while the trimmed name is non-empty, and
 * this is re-checked on every text change. The wizard's accept button is cleared while the
 * description box has focus and restored when focus leaves it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using ELMLib;
using EllaVan.ELMChangeReporterProvider.Helpers;
using EllaVan.ELMChangeReporterProvider.Properties;
using EllaVanLib.WizardFramework;

namespace EllaVan.ELMChangeReporterProvider.Wizard
{
	public class RuleNameWizardPage : WizardPage
	{
		public RuleNameWizardPage(WizardSheet wizard, Rule rule, List<string> existingNames) : base(wizard)
		{
			_existingNames = existingNames;
			_wizard = wizard;

			_rule = rule;

			InitializeComponent();
			Headline = FrameworkStrings.RuleNameWizardPage_WAS_RuleNameWizardPageHead;
		}


		#region Overrides

		public override void OnActivated()
		{
			Wizard.EnableButton(NavButtonType.Next, !IsNameEmpty());

			// Assigning Text raises TextChanged, which re-evaluates the Next button for the loaded
			// name.
			_textBoxName.Text = _rule.Name;
			_checkBoxEnabled.Checked = _rule.Enabled;
			_textBoxDescription.Text = _rule.Description;
			_numericAlertsPerMessage.Value = _rule.AlertsPerMassage;

			_textBoxName.Focus();
		}

		public override bool OnNext()
		{
			var name = _textBoxName.Text;
			if (!IsNameUnique(name))
			{
				MessageBox.Show(FrameworkStrings.RuleNameWizardPage_NextButtonClick_RuleNameAlreadyExistsErrorText, 
					FrameworkStrings.RuleNameWizardPage_NextButtonClick_RuleNameAlreadyExistsErrorCation, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}
			UpdateRuleData();
			

			return true;
		}

		#endregion // Overrides

		#region Methods

		/// <summary>
		/// Both sides are lowercased, so "Rule" and "rule" collide, while " Rule" does not; an
		/// empty list accepts any name.
		/// </summary>
		private bool IsNameUnique(string name)
		{
			foreach (var rule in _existingNames)
			{
				var ruleName = rule.ToLower();
				if (ruleName == name.ToLower())
					return false;
			}
			return true;
		}

		private void UpdateRuleData()
		{
			_rule.Name = _textBoxName.Text;
			_rule.Description = _textBoxDescription.Text;
			_rule.Enabled = _checkBoxEnabled.Checked;
			// The cast cannot lose anything, because the control only allows whole values from 1
			// to 999.
			_rule.AlertsPerMassage = (int) _numericAlertsPerMessage.Value;
		}

		#endregion // Methods

		#region Event handlers

		private void _textBoxName_TextChanged(object sender, EventArgs e)
		{
			Wizard.EnableButton(NavButtonType.Next, !IsNameEmpty());
		}

		/// <summary>
		/// Whitespace-only input counts as empty: for example, "  " trims to length 0.
		/// </summary>
		private bool IsNameEmpty()
		{
			var name = _textBoxName.Text;
			name = name.Trim();

			return name.Length == 0;
		}

		private void _textBoxDescription_Leave(object sender, EventArgs e)
		{
			_wizard.AcceptButton = _prevAcceptButton;
		}

		#endregion

		private readonly List<String> _existingNames;
		private readonly Rule _rule;
		private readonly WizardSheet _wizard;
		/// <summary>
		/// Holds the wizard's accept button while the description box has focus; the Enter handler
		/// sets it and _textBoxDescription_Leave puts it back.
		/// </summary>
		private IButtonControl _prevAcceptButton;

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private IContainer components;
		private PictureBox pictureBox1;
		private Label label1;
		LinkLabel linkLabel1;
		private TextBox _textBoxName;
		private TextBox _textBoxDescription;
		private CheckBox _checkBoxEnabled;
		private Label _labelAlertsPerMessage;
		private NumericUpDown _numericAlertsPerMessage;
		private Label _labelMessage;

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

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.label1 = new System.Windows.Forms.Label();
			this._textBoxName = new System.Windows.Forms.TextBox();
			this.linkLabel1 = new System.Windows.Forms.LinkLabel();
			this._textBoxDescription = new System.Windows.Forms.TextBox();
			this._checkBoxEnabled = new System.Windows.Forms.CheckBox();
			this._labelMessage = new System.Windows.Forms.Label();
			this._numericAlertsPerMessage = new System.Windows.Forms.NumericUpDown();
			this._labelAlertsPerMessage = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._numericAlertsPerMessage)).BeginInit();
			this.SuspendLayout();
			// 
			// pictureBox1
			// 
			this.pictureBox1.Anchor = System.Windows.Forms.AnchorStyles.Top;
			this.pictureBox1.Image = global::EllaVan.ELMChangeReporterProvider.Resources.IcoNewRule;
			this.pictureBox1.Location = new System.Drawing.Point(3, 15);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(32, 32);
			this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pictureBox1.TabIndex = 0;
			this.pictureBox1.TabStop = false;
			// 
			// label1
			// 
			this.label1.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(3, 67);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(38, 13);
			this.label1.TabIndex = 1;
			this.label1.Text = "&Name:";
			// 
			// _textBoxName
			// 
			this._textBoxName.Anchor = System.Windows.Forms.AnchorStyles.None;
			this._textBoxName.Location = new System.Drawing.Point(43, 64);
			this._textBoxName.Name = "_textBoxName";
			this._textBoxName.Size = new System.Drawing.Size(465, 20);
			this._textBoxName.TabIndex = 2;
			//
			//_textBoxName_TextChanged.
			//
			this._textBoxName.TextChanged += new EventHandler(_textBoxName_TextChanged);
			// 
			// linkLabel1
			// 
			this.linkLabel1.Anchor = System.Windows.Forms.AnchorStyles.Top;
			this.linkLabel1.LinkArea = new System.Windows.Forms.LinkArea(111, 47);
			this.linkLabel1.Location = new System.Drawing.Point(40, 16);
			this.linkLabel1.Name = "labelDescription";
			this.linkLabel1.Size = new System.Drawing.Size(468, 31);
			this.linkLabel1.TabIndex = 3;
			this.linkLabel1.TabStop = true;
			this.linkLabel1.Text = "The event log monitoring rule is a set of conditions for monitored event log mess" +
			"ages, as well as a set of actions to be performed for the detected messages.";
			this.linkLabel1.UseCompatibleTextRendering = true;
			//
			//labelDescription_LinkClicked
			//
			this.linkLabel1.LinkClicked += new LinkLabelLinkClickedEventHandler(labelDescription_LinkClicked);
			// 
			// _textBoxDescription
			// 
			this._textBoxDescription.Anchor = System.Windows.Forms.AnchorStyles.None;
			this._textBoxDescription.Location = new System.Drawing.Point(6, 116);
			this._textBoxDescription.Multiline = true;
			this._textBoxDescription.Name = "_textBoxDescription";
			this._textBoxDescription.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this._textBoxDescription.Size = new System.Drawing.Size(502, 232);
			this._textBoxDescription.TabIndex = 4;
			//
			// _textBoxDescription_Leave
			//
			this._textBoxDescription.Leave += new EventHandler(_textBoxDescription_Leave);
			//
			// _textBoxDescription_Enter
			//
			this._textBoxDescription.Enter += new EventHandler((o, o2)=>{
				_prevAcceptButton = _wizard.AcceptButton;
				_wizard.AcceptButton = null;
			});
			// 
			// _checkBoxEnabled
			// 
			this._checkBoxEnabled.Anchor = System.Windows.Forms.AnchorStyles.None;
			this._checkBoxEnabled.AutoSize = true;
			this._checkBoxEnabled.Location = new System.Drawing.Point(413, 397);
			this._checkBoxEnabled.Name = "_checkBoxEnabled";
			this._checkBoxEnabled.Size = new System.Drawing.Size(101, 17);
			this._checkBoxEnabled.TabIndex = 0;
			this._checkBoxEnabled.Text = "&Rule Enabled";
			this._checkBoxEnabled.UseVisualStyleBackColor = true;
			this._checkBoxEnabled.Visible = false;
			// 
			// _labelMessage
			// 
			this._labelMessage.Anchor = System.Windows.Forms.AnchorStyles.None;
			this._labelMessage.AutoSize = true;
			this._labelMessage.Location = new System.Drawing.Point(5, 365);
			this._labelMessage.Name = "_labelMessage";
			this._labelMessage.Size = new System.Drawing.Size(102, 13);
			this._labelMessage.TabIndex = 8;
			this._labelMessage.Text = "Generate messages:";
			// 
			// _numericAlertsPerMessage
			// 
			this._numericAlertsPerMessage.Anchor = System.Windows.Forms.AnchorStyles.None;
			this._numericAlertsPerMessage.Location = new System.Drawing.Point(113, 363);
			this._numericAlertsPerMessage.Maximum = new decimal(new int[] {
            999,
            0,
            0,
            0});
			this._numericAlertsPerMessage.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this._numericAlertsPerMessage.Name = "_numericAlertsPerMessage";
			this._numericAlertsPerMessage.Size = new System.Drawing.Size(64, 20);
			this._numericAlertsPerMessage.TabIndex = 9;
			this._numericAlertsPerMessage.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
			// 
			// _labelAlertsPerMessage
			// 
			this._labelAlertsPerMessage.Anchor = System.Windows.Forms.AnchorStyles.None;
			this._labelAlertsPerMessage.Location = new System.Drawing.Point(3, 97);
			this._labelAlertsPerMessage.Name = "_labelAlertsPerMessage";
			this._labelAlertsPerMessage.Size = new System.Drawing.Size(74, 16);
			this._labelAlertsPerMessage.TabIndex = 10;
			this._labelAlertsPerMessage.Text = "Description:";
			//
			// RuleNameWizardPage
			//
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.Controls.Add(this._labelAlertsPerMessage);
			this.Controls.Add(this._labelMessage);
			this.Controls.Add(this._numericAlertsPerMessage);
			this.Controls.Add(this._checkBoxEnabled);
			this.Controls.Add(this._textBoxDescription);
			this.Controls.Add(this.linkLabel1);
			this.Controls.Add(this._textBoxName);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.pictureBox1);
			this.Name = "RuleNameWizardPage";
			this.Size = new System.Drawing.Size(514, 417);
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._numericAlertsPerMessage)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		private void labelDescription_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			// Opens the rule help page with the system's default handler for the address.
			Process.Start("http://www.vendor.example/eventlog_monitoring_rule.html");
		}

		#endregion
	}
}
