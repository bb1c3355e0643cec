/*
 * Lets the user name one computer, either typed or picked in a network browse dialog, and turns
 * that name into a ComputerNameSource. Source builds a new object from the trimmed text on every
 * read. ValidateSource relies on that object's own Validate and shows its message when it fails.
 */
using System;
using System.Windows.Forms;
using sessioninterfaces.ComputerCollectionTypes;
using EllaVanLib;

namespace EventManager.UI.DiscoveryControls
{
    public class ComputerNameUserControl : UserControl, ISourceSelector
    {
        private System.ComponentModel.IContainer components = null;
        private Label _lblServerName;
        private TextBox _tbServerName;
        private Button _btnChoose;
        /// <summary>
        /// Set up once in the constructor to pick computers rather than folders, then reused for
        /// every Choose click.
        /// </summary>
        private readonly FolderBrowser _browser = new FolderBrowser();

        public ComputerNameUserControl()
        {
            InitializeComponent();

            _browser.Flags = BrowseFlags.BrowseForComputer;
            _browser.Title = ResourceStrings.GetText14();
        }

        /// <summary>
        /// Only the name is read; the passed object itself is not kept.
        /// </summary>
        public void Initialize(ComputerNameSource source)
        {
            _tbServerName.Text = source.Name;
        }

        public SharedObjectSource Source
        {
            get
            {
                // Each read creates a new instance, so ValidateSource and later callers get
                // separate objects built from the same text.
                ComputerNameSource m = new ComputerNameSource(_tbServerName.Text.Trim());
                return m;
            }
        }

        public bool ValidateSource()
        {
            string message;
            // The validation rules live in ComputerNameSource; this control only reports the
            // message it returns.
            var result = Source.Validate(out message);

            if (!result)
            {
                MessageBox.Show(message, MessageTexts.GetCaption(), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return result;
        }

        private void _btnChoose_Click(object sender, EventArgs e)
        {
            // The dialog is owned by the containing form and rooted at the network location.
            var dr = _browser.ShowDialog(FindForm(), CsIdl.Network) == DialogResult.OK;

            if (dr)
            {
                // The returned path is used when present; if it is empty, the display name is used
                // instead.
                _tbServerName.Text = !String.IsNullOrEmpty(_browser.DirectoryPath) ? _browser.DirectoryPath : _browser.DisplayName;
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
            this._lblServerName = new System.Windows.Forms.Label();
            this._tbServerName = new System.Windows.Forms.TextBox();
            this._btnChoose = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // _lblServerName
            // 
            this._lblServerName.AutoSize = true;
            this._lblServerName.Location = new System.Drawing.Point(-3, 29);
            this._lblServerName.Name = "_lblServerName";
            this._lblServerName.Size = new System.Drawing.Size(259, 15);
            this._lblServerName.TabIndex = 3;
            this._lblServerName.Text = "Enter computer name (FQDN or NetBIOS name):";
            // 
            // _tbServerName
            // 
            this._tbServerName.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this._tbServerName.Location = new System.Drawing.Point(0, 3);
            this._tbServerName.Name = "_tbServerName";
            this._tbServerName.Size = new System.Drawing.Size(355, 23);
            this._tbServerName.TabIndex = 1;
            // 
            // _btnChoose
            // 
            this._btnChoose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._btnChoose.Location = new System.Drawing.Point(361, 2);
            this._btnChoose.Name = "_btnChoose";
            this._btnChoose.Size = new System.Drawing.Size(102, 25);
            this._btnChoose.TabIndex = 2;
            this._btnChoose.Text = "Choose...";
            this._btnChoose.UseVisualStyleBackColor = true;
            this._btnChoose.Click += new System.EventHandler(this._btnChoose_Click);
            // 
            // ComputerNameUserControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._btnChoose);
            this.Controls.Add(this._lblServerName);
            this.Controls.Add(this._tbServerName);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "ComputerNameUserControl";
            this.Size = new System.Drawing.Size(463, 53);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
