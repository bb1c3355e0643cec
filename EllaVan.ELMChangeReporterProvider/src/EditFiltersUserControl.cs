/*
 * Lets a user edit a Rule's including filters and its notification recipients, changing that Rule
 * object as edits happen. An InitializeEditFiltersUserControl overload must run before any button
 * or radio handler, since they read the rule field. The chosen overload fills both lists from the
 * rule and selects a recipient radio button. Filter rows carry the rule's Filter objects and
 * address rows carry raw address strings, so the rule can be updated from the rows. After each
 * change the handlers raise the FiltersChanged delegate so the owner can react.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ELMLib;
using ELMLib.Forms;
using EllaVan.ChangeReporterConfigurator;
using EllaVan.ChangeReporterProviderInterfaces;

namespace EllaVan.ELMChangeReporterProvider
{
    public class EditFiltersUserControl : UserControl
    {
        /// <summary>
        /// Owns the image lists and the context menu created with it, so Dispose releases them
        /// through this one container.
        /// </summary>
        private IContainer components;
        private Button editFilterButton;
        private Button removeAddressButton;
        private Button addAddressButton;
        /// <summary>
        /// Each row's Tag is the stored address string, which SaveAdminEmails and OnAddAddressClick
        /// read back.
        /// </summary>
        private ListView addressesListView;
        private ColumnHeader addressColumnHeader;
        private Button removeFilterButton;
        private Button addFilterButton;
        /// <summary>
        /// Each row's Tag is a Filter from rule.IncludingFilters, which lets a removed row also
        /// remove its filter from the rule.
        /// </summary>
        private ListView filtersListView;
        private ColumnHeader filterNameColumnHeader;
        private ColumnHeader filterDescriptionColumnHeader;
        private PictureBox recipientsPictureBox;
        private Label recipientsSeparatorLabel;
        private Label filtersDescriptionLabel;
        private PictureBox filtersPictureBox;
        private Label filtersSeparatorLabel;
        private ImageList filtersImageList;
        private ImageList addressesImageList;
        private Label filtersHeaderLabel;
        private Label recipientsHeaderLabel;
        private ContextMenuStrip contextMenuStrip;
        private ColumnHeader addressTypeColumnHeader;
        private Panel recipientsPanel;
        /// <summary>
        /// Its CheckedChanged handler is the only place where the recipient mode is written to the
        /// rule.
        /// </summary>
        private RadioButton defaultAdminRadioButton;
        /// <summary>
        /// Has no handler of its own; checking it unchecks the default button in the same panel,
        /// whose handler records the switch.
        /// </summary>
        private RadioButton customRecipientsRadioButton;
        /// <summary>
        /// Passed to every FilterEditor that the add and edit actions open.
        /// </summary>
        private bool isBasicMode;
        private ProviderReference providerReference;
        /// <summary>
        /// Null until an initializer runs, so any handler that reads it before then throws.
        /// </summary>
        private Rule rule;
        /// <summary>
        /// Backing field of FiltersChangedEvent; null while nothing is subscribed.
        /// </summary>
        private FiltersChanged filtersChanged;

        /// <summary>
        /// Releases the container-owned components only on an explicit dispose, then lets the base
        /// class dispose the child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The edit and both remove handlers are inline lambdas attached here. The add and
        /// default-admin handlers are the named methods below.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EditFiltersUserControl));
            editFilterButton = new System.Windows.Forms.Button();
            removeAddressButton = new System.Windows.Forms.Button();
            addAddressButton = new System.Windows.Forms.Button();
            addressesListView = new System.Windows.Forms.ListView();
            addressColumnHeader = new System.Windows.Forms.ColumnHeader();
            addressTypeColumnHeader = new System.Windows.Forms.ColumnHeader();
            addressesImageList = new System.Windows.Forms.ImageList(components);
            removeFilterButton = new System.Windows.Forms.Button();
            addFilterButton = new System.Windows.Forms.Button();
            filtersListView = new System.Windows.Forms.ListView();
            filterNameColumnHeader = new System.Windows.Forms.ColumnHeader();
            filterDescriptionColumnHeader = new System.Windows.Forms.ColumnHeader();
            filtersImageList = new System.Windows.Forms.ImageList(components);
            recipientsPictureBox = new System.Windows.Forms.PictureBox();
            recipientsSeparatorLabel = new System.Windows.Forms.Label();
            filtersDescriptionLabel = new System.Windows.Forms.Label();
            filtersPictureBox = new System.Windows.Forms.PictureBox();
            filtersSeparatorLabel = new System.Windows.Forms.Label();
            filtersHeaderLabel = new System.Windows.Forms.Label();
            recipientsHeaderLabel = new System.Windows.Forms.Label();
            contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(components);
            recipientsPanel = new System.Windows.Forms.Panel();
            defaultAdminRadioButton = new System.Windows.Forms.RadioButton();
            customRecipientsRadioButton = new System.Windows.Forms.RadioButton();
            ((System.ComponentModel.ISupportInitialize)(recipientsPictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(filtersPictureBox)).BeginInit();
            recipientsPanel.SuspendLayout();
            this.SuspendLayout();
            editFilterButton.Enabled = false;
            editFilterButton.Location = new System.Drawing.Point(433, 85);
            editFilterButton.Name = f.bl(-52298820);
            editFilterButton.Size = new System.Drawing.Size(75, 23);
            editFilterButton.TabIndex = 5;
            editFilterButton.Text = f.bl(-52298939);
            editFilterButton.UseVisualStyleBackColor = true;
            editFilterButton.Click += new System.EventHandler((object sender, System.EventArgs args) =>
            {
                if (filtersListView.SelectedItems.Count != 1)
                {
                    return;
                }
                ListViewItem item = filtersListView.SelectedItems[0];
                Filter filter = (Filter)item.Tag;
                FilterEditor editor = new FilterEditor(filter, isBasicMode, true);
                editor.ExistingNames = GetFilterNames(rule.IncludingFilters);
                editor.ExistingNames.Remove(filter.Name);
                if (((Form)editor).ShowDialog() == DialogResult.OK)
                {
                    item.Text = filter.Name;
                    item.SubItems[1].Text = filter.Description;
                    filtersChanged.Invoke();
                }
            });
            removeAddressButton.Enabled = false;
            removeAddressButton.Location = new System.Drawing.Point(433, 301);
            removeAddressButton.Name = f.bl(-52298926);
            removeAddressButton.Size = new System.Drawing.Size(75, 23);
            removeAddressButton.TabIndex = 12;
            removeAddressButton.Text = f.bl(-52298896);
            removeAddressButton.UseVisualStyleBackColor = true;
            removeAddressButton.Click += new System.EventHandler((object sender, System.EventArgs args) =>
            {
                foreach (ListViewItem item in addressesListView.SelectedItems)
                {
                    addressesListView.Items.Remove(item);
                }
                SaveAdminEmails();
                filtersChanged.Invoke();
                addressesListView.Focus();
            });
            addAddressButton.Location = new System.Drawing.Point(433, 272);
            addAddressButton.Name = f.bl(-52298994);
            addAddressButton.Size = new System.Drawing.Size(75, 23);
            addAddressButton.TabIndex = 11;
            addAddressButton.Text = f.bl(-52298965);
            addAddressButton.UseVisualStyleBackColor = true;
            addAddressButton.Click += new System.EventHandler(this.OnAddAddressClick);
            ListView.ColumnHeaderCollection addressColumns = addressesListView.Columns;
            ColumnHeader[] addressHeaders = new ColumnHeader[] { addressColumnHeader, addressTypeColumnHeader };
            addressColumns.AddRange(addressHeaders);
            addressesListView.FullRowSelect = true;
            addressesListView.GridLines = true;
            addressesListView.HideSelection = false;
            addressesListView.Location = new System.Drawing.Point(44, 272);
            addressesListView.Name = f.bl(-52298951);
            addressesListView.Size = new System.Drawing.Size(383, 122);
            addressesListView.TabIndex = 10;
            addressesListView.UseCompatibleStateImageBehavior = false;
            addressesListView.View = System.Windows.Forms.View.Details;
            addressesListView.SelectedIndexChanged += new System.EventHandler((object sender, System.EventArgs args) =>
            {
                removeAddressButton.Enabled = addressesListView.SelectedItems.Count > 0;
            });
            addressColumnHeader.Text = f.bl(-52299067);
            addressColumnHeader.Width = 181;
            addressTypeColumnHeader.Text = f.bl(-52299051);
            addressTypeColumnHeader.Width = 179;
            addressesImageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            addressesImageList.ImageSize = new System.Drawing.Size(16, 16);
            addressesImageList.TransparentColor = System.Drawing.Color.Transparent;
            removeFilterButton.Enabled = false;
            removeFilterButton.Location = new System.Drawing.Point(433, 114);
            removeFilterButton.Name = f.bl(-52299026);
            removeFilterButton.Size = new System.Drawing.Size(75, 23);
            removeFilterButton.TabIndex = 6;
            removeFilterButton.Text = f.bl(-52298896);
            removeFilterButton.UseVisualStyleBackColor = true;
            removeFilterButton.Click += new System.EventHandler((object sender, System.EventArgs args) =>
            {
                if (filtersListView.SelectedItems.Count < 1)
                {
                    return;
                }
                foreach (ListViewItem item in filtersListView.SelectedItems)
                {
                    Filter filter = (Filter)item.Tag;
                    if (filter != null)
                    {
                        rule.IncludingFilters.Remove(filter);
                        item.Remove();
                    }
                }
                filtersChanged.Invoke();
            });
            addFilterButton.Location = new System.Drawing.Point(433, 56);
            addFilterButton.Name = f.bl(-52299127);
            addFilterButton.Size = new System.Drawing.Size(75, 23);
            addFilterButton.TabIndex = 4;
            addFilterButton.Text = f.bl(-52298965);
            addFilterButton.UseVisualStyleBackColor = true;
            addFilterButton.Click += new System.EventHandler(this.OnAddFilterClick);
            ListView.ColumnHeaderCollection filterColumns = filtersListView.Columns;
            ColumnHeader[] filterHeaders = new ColumnHeader[] { filterNameColumnHeader, filterDescriptionColumnHeader };
            filterColumns.AddRange(filterHeaders);
            filtersListView.FullRowSelect = true;
            filtersListView.GridLines = true;
            filtersListView.HideSelection = false;
            filtersListView.Location = new System.Drawing.Point(44, 57);
            filtersListView.Name = f.bl(-52299105);
            filtersListView.Size = new System.Drawing.Size(383, 138);
            filtersListView.TabIndex = 3;
            filtersListView.UseCompatibleStateImageBehavior = false;
            filtersListView.View = System.Windows.Forms.View.Details;
            filtersListView.SelectedIndexChanged += new System.EventHandler((object sender, System.EventArgs args) =>
            {
                removeFilterButton.Enabled = filtersListView.SelectedItems.Count > 0;
                editFilterButton.Enabled = filtersListView.SelectedItems.Count == 1;
            });
            filterNameColumnHeader.Text = f.bl(-52299099);
            filterNameColumnHeader.Width = 122;
            filterDescriptionColumnHeader.Text = f.bl(-52299074);
            filterDescriptionColumnHeader.Width = 239;
            filtersImageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            filtersImageList.ImageSize = new System.Drawing.Size(16, 16);
            filtersImageList.TransparentColor = System.Drawing.Color.Transparent;
            recipientsPictureBox.Image = (Image)(resources.GetObject(f.bl(-52299200)));
            recipientsPictureBox.Location = new System.Drawing.Point(2, 192);
            recipientsPictureBox.Name = f.bl(-52299160);
            recipientsPictureBox.Size = new System.Drawing.Size(32, 32);
            recipientsPictureBox.TabIndex = 163;
            recipientsPictureBox.TabStop = false;
            recipientsSeparatorLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            recipientsSeparatorLabel.Location = new System.Drawing.Point(59, 210);
            recipientsSeparatorLabel.Name = f.bl(-52299142);
            recipientsSeparatorLabel.Size = new System.Drawing.Size(698, 2);
            recipientsSeparatorLabel.TabIndex = 8;
            recipientsSeparatorLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            filtersDescriptionLabel.AutoSize = true;
            filtersDescriptionLabel.Font = new System.Drawing.Font(f.bl(-52301800), 9f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            filtersDescriptionLabel.ForeColor = System.Drawing.Color.Black;
            filtersDescriptionLabel.Location = new System.Drawing.Point(41, 35);
            filtersDescriptionLabel.Name = f.bl(-52297865);
            filtersDescriptionLabel.Size = new System.Drawing.Size(258, 15);
            filtersDescriptionLabel.TabIndex = 2;
            filtersDescriptionLabel.Text = f.bl(-52299255);
            filtersPictureBox.Image = (Image)(resources.GetObject(f.bl(-52299214)));
            filtersPictureBox.Location = new System.Drawing.Point(2, 1);
            filtersPictureBox.Name = f.bl(-52304422);
            filtersPictureBox.Size = new System.Drawing.Size(32, 32);
            filtersPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            filtersPictureBox.TabIndex = 159;
            filtersPictureBox.TabStop = false;
            filtersSeparatorLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            filtersSeparatorLabel.Location = new System.Drawing.Point(74, 19);
            filtersSeparatorLabel.Name = f.bl(-52304404);
            filtersSeparatorLabel.Size = new System.Drawing.Size(722, 2);
            filtersSeparatorLabel.TabIndex = 1;
            filtersSeparatorLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            filtersHeaderLabel.AutoSize = true;
            filtersHeaderLabel.Font = new System.Drawing.Font(f.bl(-52304389), 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            filtersHeaderLabel.Location = new System.Drawing.Point(41, 11);
            filtersHeaderLabel.Name = f.bl(-52299405);
            filtersHeaderLabel.Size = new System.Drawing.Size(62, 13);
            filtersHeaderLabel.TabIndex = 0;
            filtersHeaderLabel.Text = f.bl(-52304508);
            recipientsHeaderLabel.AutoSize = true;
            recipientsHeaderLabel.Font = new System.Drawing.Font(f.bl(-52304389), 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            recipientsHeaderLabel.Location = new System.Drawing.Point(41, 203);
            recipientsHeaderLabel.Name = f.bl(-52298432);
            recipientsHeaderLabel.Size = new System.Drawing.Size(65, 13);
            recipientsHeaderLabel.TabIndex = 7;
            recipientsHeaderLabel.Text = f.bl(-52304472);
            contextMenuStrip.Name = f.bl(-52304452);
            contextMenuStrip.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            contextMenuStrip.Size = new System.Drawing.Size(61, 4);
            recipientsPanel.Controls.Add(this.defaultAdminRadioButton);
            recipientsPanel.Controls.Add(this.customRecipientsRadioButton);
            recipientsPanel.Location = new System.Drawing.Point(44, 222);
            recipientsPanel.Margin = new System.Windows.Forms.Padding(0, 10, 0, 0);
            recipientsPanel.Name = f.bl(-52304572);
            recipientsPanel.Size = new System.Drawing.Size(383, 47);
            recipientsPanel.TabIndex = 9;
            defaultAdminRadioButton.AutoSize = true;
            defaultAdminRadioButton.Location = new System.Drawing.Point(3, 1);
            defaultAdminRadioButton.Name = f.bl(-52304554);
            defaultAdminRadioButton.Size = new System.Drawing.Size(152, 17);
            defaultAdminRadioButton.TabIndex = 0;
            defaultAdminRadioButton.TabStop = true;
            defaultAdminRadioButton.Text = f.bl(-52304518);
            defaultAdminRadioButton.UseVisualStyleBackColor = true;
            defaultAdminRadioButton.CheckedChanged += new System.EventHandler(this.OnDefaultAdminCheckedChanged);
            customRecipientsRadioButton.AutoSize = true;
            customRecipientsRadioButton.Location = new System.Drawing.Point(3, 24);
            customRecipientsRadioButton.Name = f.bl(-52304614);
            customRecipientsRadioButton.Size = new System.Drawing.Size(111, 17);
            customRecipientsRadioButton.TabIndex = 1;
            customRecipientsRadioButton.TabStop = true;
            customRecipientsRadioButton.Text = f.bl(-52304594);
            customRecipientsRadioButton.UseVisualStyleBackColor = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(filtersHeaderLabel);
            this.Controls.Add(editFilterButton);
            this.Controls.Add(recipientsHeaderLabel);
            this.Controls.Add(removeFilterButton);
            this.Controls.Add(recipientsPanel);
            this.Controls.Add(addFilterButton);
            this.Controls.Add(filtersListView);
            this.Controls.Add(filtersDescriptionLabel);
            this.Controls.Add(removeAddressButton);
            this.Controls.Add(addAddressButton);
            this.Controls.Add(filtersPictureBox);
            this.Controls.Add(addressesListView);
            this.Controls.Add(recipientsSeparatorLabel);
            this.Controls.Add(filtersSeparatorLabel);
            this.Controls.Add(recipientsPictureBox);
            this.Name = f.bl(-52304696);
            this.Size = new System.Drawing.Size(510, 424);
            ((System.ComponentModel.ISupportInitialize)(recipientsPictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(filtersPictureBox)).EndInit();
            recipientsPanel.ResumeLayout(false);
            recipientsPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        // The designer's constructor was lost from the tree; without it the page stays empty.
        public EditFiltersUserControl()
        {
            // Builds and wires every child control; the lists stay empty until an initializer
            // loads a rule.
            InitializeComponent();
        }

        /// <summary>
        /// All subscribers share one delegate field. With none attached, each Invoke in this class
        /// throws NullReferenceException.
        /// </summary>
        public event EditFiltersUserControl.FiltersChanged FiltersChangedEvent
        {
            add
            {
                // Delegate.Combine appends the handler, so subscribers run in the order they were
                // added and a handler added twice runs twice.
                filtersChanged = (FiltersChanged)System.Delegate.Combine(filtersChanged, value);
            }
            remove
            {
                // Delegate.Remove drops the last occurrence of value; removing the only handler
                // sets the field back to null.
                filtersChanged = (FiltersChanged)System.Delegate.Remove(filtersChanged, value);
            }
        }

        /// <summary>
        /// This overload leaves isBasicMode and providerReference as they were.
        /// </summary>
        public void InitializeEditFiltersUserControl(Rule rule)
        {
            this.rule = rule;
            LoadRule();
        }

        /// <summary>
        /// All three fields are stored before LoadRule, because loading can raise the radio
        /// handler, which writes to rule.
        /// </summary>
        public void InitializeEditFiltersUserControl(Rule rule, ProviderReference providerReference, bool isBasicMode)
        {
            this.providerReference = providerReference;
            this.rule = rule;
            this.isBasicMode = isBasicMode;
            LoadRule();
        }

        /// <summary>
        /// Rows are appended, not replaced, so loading twice lists every filter and address twice.
        /// </summary>
        private void LoadRule()
        {
            foreach (Filter filter in rule.IncludingFilters)
            {
                AddFilterItem(filter);
            }
            foreach (string address in rule.AdminEmails)
            {
                AddAddressItem(address);
            }
            // Checking the default button raises OnDefaultAdminCheckedChanged only when its state
            // really changes, and that handler writes the same value back to the rule.
            if (rule.UseDefaultAdmin)
            {
                defaultAdminRadioButton.Checked = true;
            }
            else
            {
                customRecipientsRadioButton.Checked = true;
            }
            // Checking the custom button raises no CheckedChanged on the default button if it was
            // already unchecked, so the controls are set here directly.
            UpdateRecipientControls();
        }

        private void AddAddressItem(string address)
        {
            // Only an address with a single '@' splits into two parts; for example "a@b@c" gives
            // three parts and keeps the plain text and default type.
            string[] parts = address.Split(new char[] { '@' });
            string text = address;
            string addressType = f.bl(-52304681);
            // An entry counts as SMS only with exactly one '@', a domain listed as a
            // PhoneProviders value, and a local part of digits only. An empty local part also
            // passes. For example, "5551234@<listed domain>" shows the number and the provider key
            // instead of the address.
            if (parts.Length == 2 && PhoneProviders.Providers.ContainsValue(parts[1]) && IsDigitsOnly(parts[0]))
            {
                // Stays empty only if no key matches, which the ContainsValue check has already
                // ruled out.
                string providerName = string.Empty;
                // If several keys share a domain, the first one enumerated wins.
                foreach (KeyValuePair<string, string> phoneProvider in PhoneProviders.Providers)
                {
                    if (phoneProvider.Value == parts[1])
                    {
                        providerName = phoneProvider.Key;
                        break;
                    }
                }
                // The format receives the digits as argument 0 and the provider key as argument 1.
                text = string.Format(f.bl(-52304670), parts[0], providerName);
                addressType = f.bl(-52304654);
            }
            {
                ListViewItem item = new ListViewItem();
                item.Text = text;
                // Tag keeps the raw address even when Text shows a number and provider, so saving
                // and the duplicate list use the real address.
                item.Tag = address;
                item.SubItems.Add(addressType);
                item.ImageIndex = 0;
                addressesListView.Items.Add(item);
            }
        }

        /// <summary>
        /// char.IsDigit accepts any Unicode decimal digit, not just 0-9, and an empty sequence
        /// returns true.
        /// </summary>
        private bool IsDigitsOnly(IEnumerable<char> value)
        {
            foreach (char symbol in value)
            {
                if (!char.IsDigit(symbol))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The Tag holds the rule's own Filter object, so edits made through the editor change the
        /// rule directly.
        /// </summary>
        private void AddFilterItem(Filter filter)
        {
            ListViewItem item = new ListViewItem();
            item.Text = filter.Name;
            item.ImageIndex = 0;
            item.Tag = filter;
            item.SubItems.Add(filter.Description);
            filtersListView.Items.Add(item);
        }

        private void OnAddFilterClick(object sender, System.EventArgs args)
        {
            // The editor fills this new Filter, so after OK the same object goes to both the rule
            // and the new row.
            Filter filter = new Filter();
            FilterEditor editor = new FilterEditor(filter, isBasicMode, true);
            // Picks the editor title from the description label's text; if neither substring is
            // present the editor keeps its own title.
            if (filtersDescriptionLabel.Text.Contains(f.bl(-52304763)))
            {
                editor.SetTitle(f.bl(-52304747));
            }
            else if (filtersDescriptionLabel.Text.Contains(f.bl(-52304717)))
            {
                editor.SetTitle(f.bl(-52304829));
            }
            // This holds every current name, so the editor can refuse a duplicate.
            editor.ExistingNames = GetFilterNames(rule.IncludingFilters);
            if (((Form)editor).ShowDialog() == DialogResult.OK)
            {
                // The filter joins the rule only on OK; a cancelled new filter is dropped.
                rule.IncludingFilters.Add(filter);
                AddFilterItem(filter);
                filtersChanged.Invoke();
            }
        }

        /// <summary>
        /// Same enabling logic as OnDefaultAdminCheckedChanged, but it neither touches the rule nor
        /// raises the change delegate, so LoadRule can call it without reporting a change.
        /// </summary>
        private void UpdateRecipientControls()
        {
            addressesListView.Enabled = !defaultAdminRadioButton.Checked;
            addAddressButton.Enabled = !defaultAdminRadioButton.Checked;
            // Remove stays disabled without a selection even in custom mode; the list's
            // SelectedIndexChanged handler enables it once a row is picked.
            removeAddressButton.Enabled = !defaultAdminRadioButton.Checked && addressesListView.SelectedItems.Count > 0;
        }

        private void OnAddAddressClick(object sender, System.EventArgs args)
        {
            List<MailAddress> existingAddresses = new List<MailAddress>();
            foreach (ListViewItem item in addressesListView.Items)
            {
                MailAddress mailAddress = new MailAddress();
                // The row's stored address (an SMS row shows other text), lower-cased and trimmed
                // so the form can compare new entries to these without regard to case or spacing.
                mailAddress.Mail = ((string)item.Tag).ToLower().Trim();
                existingAddresses.Add(mailAddress);
            }
            // The form receives the existing addresses; on OK its MailAddress string becomes a new
            // row.
            MailAddressForm form = new MailAddressForm(existingAddresses);
            if (DialogResult.OK == ((Form)form).ShowDialog(this))
            {
                AddAddressItem(form.MailAddress);
                // Rebuilding after the row is added keeps AdminEmails in the same order as the
                // list.
                SaveAdminEmails();
                filtersChanged.Invoke();
            }
        }

        /// <summary>
        /// Rebuilds AdminEmails from the stored address of each row, in list order.
        /// </summary>
        private void SaveAdminEmails()
        {
            List<string> emails = new List<string>(addressesListView.Items.Count);
            foreach (ListViewItem item in addressesListView.Items)
            {
                emails.Add((string)item.Tag);
            }
            // The rule gets a new list instead of having its old one edited; for example two rows
            // give a two-item list in the same order.
            rule.AdminEmails = emails;
        }

        /// <summary>
        /// Returns a new list, so removing a name from it leaves the rule's filters untouched.
        /// </summary>
        private List<string> GetFilterNames(List<Filter> filters)
        {
            List<string> names = new List<string>(filters.Count);
            foreach (Filter filter in filters)
            {
                // Names are copied in filter order, duplicates included.
                names.Add(filter.Name);
            }
            return names;
        }

        private void OnDefaultAdminCheckedChanged(object sender, System.EventArgs args)
        {
            // The mode is written first, so a subscriber invoked below reads the new
            // UseDefaultAdmin value.
            rule.UseDefaultAdmin = defaultAdminRadioButton.Checked;
            addressesListView.Enabled = !defaultAdminRadioButton.Checked;
            addAddressButton.Enabled = !defaultAdminRadioButton.Checked;
            removeAddressButton.Enabled = !defaultAdminRadioButton.Checked && addressesListView.SelectedItems.Count > 0;
            // LoadRule checks this button, which raises this handler. A subscriber may not exist
            // yet, so the catch absorbs the exception from the empty delegate.
            try
            {
                filtersChanged.Invoke();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Takes no arguments, so a subscriber learns only that something changed and must read the
        /// rule itself.
        /// </summary>
        public delegate void FiltersChanged();
    }
}
