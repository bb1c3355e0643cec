/*
 * Edits an ADContainerSource. Initialize copies the source's canonical name, excluded containers
 * and computer-type flags into the controls, and the Source getter writes the controls back into
 * that same object and returns it. The text box is read-only, so the container name changes only
 * through the Choose button, which launches a separate browser process under the stored domain
 * credentials. The Exclude button edits the excluded-container set in a modal form.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using sessioninterfaces.ComputerCollectionTypes;
using EllaVanLib;

namespace EventManager.UI.DiscoveryControls
{
    public class ADUserControl : UserControl, ISourceSelector
    {
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Replaced by Initialize; the default instance lets Source be read before Initialize runs,
        /// though the credential fields are then still null.
        /// </summary>
        private ADContainerSource _source = new ADContainerSource();
        /// <summary>
        /// Kept as a copy of the source's list, so exclusion edits reach the source only when
        /// Source is read.
        /// </summary>
        private EllaVanLib.HashSet<string> _excludeContainers = new EllaVanLib.HashSet<string>();

        /// <summary>
        /// Passed unchanged to the container browser process and to the exclude form.
        /// </summary>
        private string _domain, _userName, _password;

        private CheckBox _chbMember;
        private CheckBox _chbAll;
        private CheckBox _chbDCs;
        private TextBox _tbCanonicalName;
        private Button _btnChooseContainer;
        private Label _lblSelectInternal;
        private Button _btnExcludeContainers;
        private Label _lblExcludeContainers;

        public ADUserControl()
        {
            InitializeComponent();
        }

        public void Initialize(ADContainerSource source, string domain, string userName, string password)
        {
            this._source = source;
            this._domain = domain;
            this._userName = userName;
            this._password = password;

            this._excludeContainers = new EllaVanLib.HashSet<string>(_source.ExcludeContainers);
            _tbCanonicalName.Text = source.CanonicalName;

            _chbMember.Checked = ComputerTypeHelper.IsSet(source.ComputerType, ComputerType.Member);
            _chbAll.Checked = ComputerTypeHelper.IsSet(source.ComputerType, ComputerType.All);
            _chbDCs.Checked = ComputerTypeHelper.IsSet(source.ComputerType, ComputerType.DomainControllers);
        }

        public SharedObjectSource Source
        {
            get
            {
                // One flag is OR-ed in per checked box: Member and Domain Controllers checked
                // gives Member | DomainControllers, and no box checked leaves None, which
                // ValidateSource rejects.
                ComputerType containerComputerType = ComputerType.None;
                containerComputerType |= _chbMember.Checked ? ComputerType.Member : ComputerType.None;
                containerComputerType |= _chbAll.Checked ? ComputerType.All : ComputerType.None;
                containerComputerType |= _chbDCs.Checked ? ComputerType.DomainControllers : ComputerType.None;

                // This mutates and returns the instance given to Initialize rather than a copy, so
                // the caller's object holds the edited values.
                _source.ComputerType = containerComputerType;
                _source.CanonicalName = GetCanonicalName();
                _source.ExcludeContainers = new List<string>(_excludeContainers);

                return _source;
            }
        }

        private string GetCanonicalName()
        {
            // Surrounding whitespace is dropped before the name is stored or handed to the
            // browser.
            string canonicalName = _tbCanonicalName.Text.Trim();
            return canonicalName;
        }

        private void SetCanonicalName(String newCanonicalName)
        {
            _tbCanonicalName.Text = newCanonicalName;
        }

        public bool ValidateSource()
        {
            // The name is checked first, so a source with no name and no box checked reports only
            // the name message.
            if (String.IsNullOrEmpty(_tbCanonicalName.Text))
            {
                ShowMessageBox(String.Format(ResourceStrings.GetText25(), _source.SourceTypeName));
                return false;
            }
            else if (!_chbMember.Checked && !_chbAll.Checked && !_chbDCs.Checked)
            {
                ShowMessageBox(ResourceStrings.GetText07());
                return false;
            }

            return true;
        }

        private static void ShowMessageBox(string message)
        {
            var dr = MessageBox.Show(message, MessageTexts.GetCaption(), MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        private void _btnChooseContainer_Click(object sender, EventArgs e)
        {
            String newCanonicalName = GetCanonicalName();

            // The current name goes in by reference and the launched browser may replace it;
            // CheckLaunchResult turns the launch outcome into a logon result.
            ContainerBrowser.LogonResult result = ProcessLauncher.CheckLaunchResult(ProcessLauncher.LaunchProcessAsUser(Handle, ResourceStrings.GetText05(), ResourceStrings.GetText04(), this._domain, this._userName, this._password, ref newCanonicalName), this._password);
            // On any other result, the text box keeps its previous name.
            if (result == ContainerBrowser.LogonResult.Success)
            {
                SetCanonicalName(newCanonicalName);
            }
        }

        private void _btnExcludeContainers_Click(object sender, EventArgs e)
        {
            using (var excludeContainerForm = new ExcludeContainerForm(_domain, _userName, _password))
            {
                // A control not yet placed on a form shows the dialog without an owner.
                if (this.ParentForm != null)
                {
                    excludeContainerForm.Owner = this.ParentForm;
                }

                // The form starts from the current set, and only an OK close assigns the form's
                // set back to the field.
                excludeContainerForm.ExcludeContainers = _excludeContainers;
                bool result = excludeContainerForm.ShowDialog() == DialogResult.OK;

                if (result)
                {
                    _excludeContainers = excludeContainerForm.ExcludeContainers;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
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
            this._chbMember = new System.Windows.Forms.CheckBox();
            this._chbAll = new System.Windows.Forms.CheckBox();
            this._chbDCs = new System.Windows.Forms.CheckBox();
            this._tbCanonicalName = new System.Windows.Forms.TextBox();
            this._btnChooseContainer = new System.Windows.Forms.Button();
            this._lblSelectInternal = new System.Windows.Forms.Label();
            this._btnExcludeContainers = new System.Windows.Forms.Button();
            this._lblExcludeContainers = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // _chbMember
            // 
            this._chbMember.AutoSize = true;
            this._chbMember.Location = new System.Drawing.Point(31, 57);
            this._chbMember.Name = "_chbMember";
            this._chbMember.Size = new System.Drawing.Size(127, 19);
            this._chbMember.TabIndex = 3;
            this._chbMember.Text = "Member Computers";
            this._chbMember.UseVisualStyleBackColor = true;
            // 
            // _chbAll
            // 
            this._chbAll.AutoSize = true;
            this._chbAll.Location = new System.Drawing.Point(31, 83);
            this._chbAll.Name = "_chbAll";
            this._chbAll.Size = new System.Drawing.Size(228, 19);
            this._chbAll.TabIndex = 4;
            this._chbAll.Text = "All Windows audited computers";
            this._chbAll.UseVisualStyleBackColor = true;
            // 
            // _chbDCs
            // 
            this._chbDCs.AutoSize = true;
            this._chbDCs.Location = new System.Drawing.Point(31, 110);
            this._chbDCs.Name = "_chbDCs";
            this._chbDCs.Size = new System.Drawing.Size(95, 19);
            this._chbDCs.TabIndex = 5;
            this._chbDCs.Text = "Domain Controllers";
            this._chbDCs.UseVisualStyleBackColor = true;
            // 
            // _tbCanonicalName
            // 
            this._tbCanonicalName.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this._tbCanonicalName.Location = new System.Drawing.Point(0, 3);
            this._tbCanonicalName.Name = "_tbCanonicalName";
            this._tbCanonicalName.ReadOnly = true;
            this._tbCanonicalName.Size = new System.Drawing.Size(359, 23);
            this._tbCanonicalName.TabIndex = 1;
            // 
            // _btnChooseContainer
            // 
            this._btnChooseContainer.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._btnChooseContainer.AutoSize = true;
            this._btnChooseContainer.Location = new System.Drawing.Point(365, 2);
            this._btnChooseContainer.Name = "_btnChooseContainer";
            this._btnChooseContainer.Size = new System.Drawing.Size(102, 25);
            this._btnChooseContainer.TabIndex = 2;
            this._btnChooseContainer.Text = "Choose...";
            this._btnChooseContainer.UseVisualStyleBackColor = true;
            this._btnChooseContainer.Click += new System.EventHandler(this._btnChooseContainer_Click);
            // 
            // _lblSelectInternal
            // 
            this._lblSelectInternal.AutoSize = true;
            this._lblSelectInternal.Location = new System.Drawing.Point(-3, 141);
            this._lblSelectInternal.Name = "_lblSelectInternal";
            this._lblSelectInternal.Size = new System.Drawing.Size(255, 15);
            this._lblSelectInternal.TabIndex = 6;
            this._lblSelectInternal.Text = "Select what to internally monitor for changes:";
            // 
            // _btnExcludeContainers
            // 
            this._btnExcludeContainers.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._btnExcludeContainers.Location = new System.Drawing.Point(365, 136);
            this._btnExcludeContainers.Name = "_btnExcludeContainers";
            this._btnExcludeContainers.Size = new System.Drawing.Size(102, 25);
            this._btnExcludeContainers.TabIndex = 7;
            this._btnExcludeContainers.Text = "Exclude...";
            this._btnExcludeContainers.UseVisualStyleBackColor = true;
            this._btnExcludeContainers.Click += new System.EventHandler(this._btnExcludeContainers_Click);
            // 
            // _lblExcludeContainers
            // 
            this._lblExcludeContainers.AutoSize = true;
            this._lblExcludeContainers.Location = new System.Drawing.Point(-3, 29);
            this._lblExcludeContainers.Name = "_lblExcludeContainers";
            this._lblExcludeContainers.Size = new System.Drawing.Size(349, 15);
            this._lblExcludeContainers.TabIndex = 8;
            this._lblExcludeContainers.Text = "Exclude specific containers in the current domain from monitoring:";
            // 
            // ADUserControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._lblExcludeContainers);
            this.Controls.Add(this._btnExcludeContainers);
            this.Controls.Add(this._lblSelectInternal);
            this.Controls.Add(this._btnChooseContainer);
            this.Controls.Add(this._chbMember);
            this.Controls.Add(this._chbAll);
            this.Controls.Add(this._chbDCs);
            this.Controls.Add(this._tbCanonicalName);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "ADUserControl";
            this.Size = new System.Drawing.Size(467, 167);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
