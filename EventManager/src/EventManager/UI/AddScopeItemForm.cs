/*
 * Shows a dialog for adding one scope item, chosen as a computer name, an Active Directory
 * container or an IP address range. Each radio button enables only its own input control. OK takes
 * the source from the control of the checked option, checks it with the control's own validation
 * and then against the disallowed list, and only then stores it in ScopeItem and closes with
 * DialogResult.OK. The account name and password are used only to set up the Active Directory
 * control.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using EventManager.UI.DiscoveryControls;
using sessioninterfaces.ComputerCollectionTypes;

namespace EventManager.UI
{
    public class AddScopeItemForm : Form
    {
        private readonly List<SharedObjectSource> _disallowedNames;
        private readonly string _accountName;
        private readonly string _password;
        private SharedObjectSource _scopeItem;

        private Button okButton;
        private Button cancelButton;
        private RadioButton radioLocalComputerName;
        private ComputerNameUserControl computerUserControl;
        private RadioButton radioADDynamicList;
        private RadioButton radioSelectIPRange;
        private ADUserControl adUserControl;
        private IPRangeUserControl ipRangeUserControl;
        private IContainer components = null;

        public AddScopeItemForm(List<SharedObjectSource> disallowedNames, string accountName, string password)
        {
            InitializeComponent();
            _disallowedNames = disallowedNames;
            _accountName = accountName;
            _password = password;
        }

        public SharedObjectSource ScopeItem
        {
            get { return _scopeItem; }
        }

        private void OnOk(object sender, EventArgs e)
        {
            SharedObjectSource source;

            ISourceSelector sourceControl;
            // If neither the computer-name option nor the Active Directory option is checked, the
            // IP range control is used.
            if (!radioLocalComputerName.Checked)
            {
                if (!radioADDynamicList.Checked)
                {
                    sourceControl = ipRangeUserControl;
                }
                else
                {
                    sourceControl = adUserControl;
                }
            }
            else
            {
                sourceControl = computerUserControl;
            }

            source = sourceControl.Source;

            // The disallowed-name check runs only after the control's own validation passes; on
            // any failure the dialog stays open and ScopeItem is unchanged.
            if (!sourceControl.ValidateSource() || !ValidateSourceInappropriateName(source)) return;

            _scopeItem = source;
            DialogResult = DialogResult.OK;

            Close();
        }

        private bool ValidateSourceInappropriateName(SharedObjectSource source)
        {
            // The source is rejected if it Equals any disallowed entry; an empty list accepts
            // every source.
            if (_disallowedNames.TrueForAll(delegate(SharedObjectSource s)
            {
                return !s.Equals(source);
            }))
            {
                return true;
            }

            MessageBox.Show(ResourceStrings.GetText29(), MessageTexts.GetErrorCaption(),
            MessageBoxButtons.OK, MessageBoxIcon.Error);

            return false;
        }

        private void OnLocalComputerCheckedChanged(object sender, EventArgs e)
        {
            // Checking one radio button unchecks the others, raising CheckedChanged on both, so
            // only the selected option's control stays enabled.
            computerUserControl.Enabled = radioLocalComputerName.Checked;
        }

        private void OnADCheckedChanged(object sender, EventArgs e)
        {
            adUserControl.Enabled = radioADDynamicList.Checked;
        }

        private void OnIPRangeCheckedChanged(object sender, EventArgs e)
        {
            ipRangeUserControl.Enabled = radioSelectIPRange.Checked;
        }

        private void OnFormLoaded(object sender, EventArgs e)
        {
            string domainName = GetDomainName(_accountName);
            // This handler is wired to the Active Directory control's Load event, and the domain
            // passed may be null if the account name cannot be parsed.
            adUserControl.Initialize(new ADContainerSource(), GetDomainName(_accountName), _accountName, _password);
        }

        private static string GetDomainName(string accountName)
        {
            string domainName;
            try
            {
                UserNameParser parser = UserNameParserFactory.GetUserNameParser(accountName);
                parser.Parse(accountName);
                domainName = parser.Domain;
            }
            catch (UserNameParseException unpe)
            {
                Trace.TraceError(unpe.Message);
                // Only UserNameParseException is caught and logged; other parser errors reach the
                // caller.
                domainName = null;
            }
            return domainName;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The OK button has no DialogResult, so OnOk sets it after validation; Cancel closes the
        /// dialog through its DialogResult. The computer-name option starts checked, with the other
        /// two controls disabled.
        /// </summary>
        private void InitializeComponent()
        {
            okButton = new Button();
            cancelButton = new Button();
            radioLocalComputerName = new RadioButton();
            radioADDynamicList = new RadioButton();
            radioSelectIPRange = new RadioButton();
            ipRangeUserControl = new IPRangeUserControl();
            adUserControl = new ADUserControl();
            computerUserControl = new ComputerNameUserControl();
            SuspendLayout();

            okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            okButton.Location = new Point(315, 378);
            okButton.Name = "okButton";
            okButton.Size = new Size(87, 27);
            okButton.TabIndex = 100;
            okButton.Text = "OK";
            okButton.UseVisualStyleBackColor = true;
            okButton.Click += new EventHandler(OnOk);

            cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            cancelButton.DialogResult = DialogResult.Cancel;
            cancelButton.Location = new Point(408, 378);
            cancelButton.Name = "cancelButton";
            cancelButton.Size = new Size(87, 27);
            cancelButton.TabIndex = 101;
            cancelButton.Text = "Cancel";
            cancelButton.UseVisualStyleBackColor = true;

            radioLocalComputerName.AutoSize = true;
            radioLocalComputerName.Checked = true;
            radioLocalComputerName.Location = new Point(11, 12);
            radioLocalComputerName.Name = "radioLocalComputerName";
            radioLocalComputerName.Size = new Size(115, 19);
            radioLocalComputerName.TabIndex = 1;
            radioLocalComputerName.TabStop = true;
            radioLocalComputerName.Text = "Computer name";
            radioLocalComputerName.UseVisualStyleBackColor = true;
            radioLocalComputerName.CheckedChanged += new EventHandler(OnLocalComputerCheckedChanged);

            radioADDynamicList.AutoSize = true;
            radioADDynamicList.Location = new Point(11, 96);
            radioADDynamicList.Name = "radioADDynamicList";
            radioADDynamicList.Size = new Size(165, 19);
            radioADDynamicList.TabIndex = 10;
            radioADDynamicList.TabStop = true;
            radioADDynamicList.Text = "Active Directory container";
            radioADDynamicList.UseVisualStyleBackColor = true;
            radioADDynamicList.CheckedChanged += new EventHandler(OnADCheckedChanged);

            radioSelectIPRange.AutoSize = true;
            radioSelectIPRange.Location = new Point(11, 294);
            radioSelectIPRange.Name = "radioSelectIPRange";
            radioSelectIPRange.Size = new Size(114, 19);
            radioSelectIPRange.TabIndex = 20;
            radioSelectIPRange.TabStop = true;
            radioSelectIPRange.Text = "IP address range";
            radioSelectIPRange.UseVisualStyleBackColor = true;
            radioSelectIPRange.CheckedChanged += new EventHandler(OnIPRangeCheckedChanged);

            ipRangeUserControl.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            ipRangeUserControl.Enabled = false;
            ipRangeUserControl.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            ipRangeUserControl.Location = new Point(30, 319);
            ipRangeUserControl.Name = "ipRangeUserControl";
            ipRangeUserControl.Size = new Size(465, 33);
            ipRangeUserControl.TabIndex = 0;

            adUserControl.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            adUserControl.Enabled = false;
            adUserControl.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            adUserControl.Location = new Point(30, 121);
            adUserControl.Name = "adUserControl";
            adUserControl.Size = new Size(465, 167);
            adUserControl.TabIndex = 102;
            adUserControl.Load += new EventHandler(OnFormLoaded);

            computerUserControl.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            computerUserControl.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            computerUserControl.Location = new Point(30, 37);
            computerUserControl.Name = "computerUserControl";
            computerUserControl.Size = new Size(465, 53);
            computerUserControl.TabIndex = 5;

            AcceptButton = okButton;
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = cancelButton;
            ClientSize = new Size(507, 417);
            Controls.Add(ipRangeUserControl);
            Controls.Add(adUserControl);
            Controls.Add(radioSelectIPRange);
            Controls.Add(radioADDynamicList);
            Controls.Add(computerUserControl);
            Controls.Add(radioLocalComputerName);
            Controls.Add(okButton);
            Controls.Add(cancelButton);
            Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "AddScopeItemForm";
            ShowIcon = false;
            ShowInTaskbar = false;
            SizeGripStyle = SizeGripStyle.Hide;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Add Scope Item";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
