// Part of ELMLib, missing from the tree and written from its caller 089 (the ELM change-reporter
// provider): the ELM dialogs and the filter list the provider's pages hold. Plainest working forms:
// each edits what its caller hands it and says OK or Cancel.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using EllaVan.ChangeReporterProviderInterfaces;

namespace ELMLib.Forms
{
    /// <summary>A rule's filters (including or excluding) in a list, with add, edit and remove.</summary>
    public class FiltersListUserControl : UserControl
    {
        public delegate void FiltersChanged();

        public event FiltersChanged FiltersChangedEvent;

        private readonly Label caption = new Label { Dock = DockStyle.Top, AutoSize = true };
        private readonly ListView list = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };
        private readonly ContextMenuStrip menu = new ContextMenuStrip();

        public FiltersListUserControl()
        {
            list.Columns.Add("Filter", 200);
            list.Columns.Add("Description", 300);
            list.ContextMenuStrip = menu;
            menu.Items.Add("Add...", null, (s, e) => AddFilter());
            menu.Items.Add("Edit...", null, (s, e) => EditFilter());
            menu.Items.Add("Remove", null, (s, e) => RemoveFilter());
            Controls.Add(list);
            Controls.Add(caption);
        }

        /// <summary>The filters shown; the rule's own list, so edits change the rule. Null before Initialaze.</summary>
        public List<Filter> Filters { get; private set; }

        /// <summary>Whether the description column is shown.</summary>
        public bool ShowDetails
        {
            get { return list.Columns[1].Width > 0; }
            set { list.Columns[1].Width = value ? 300 : 0; }
        }

        /// <summary>Whether a filter may name the computers it covers (FilterEditor's computer box).</summary>
        public bool ShowScopeControls { get; set; }

        /// <summary>Whether the free version's notice was shown; this version shows none.</summary>
        public bool IsFreeVerWindowShowed { get; set; }

        public void Initialaze(List<Filter> filters, string text, bool isBasicMode)
        {
            Filters = filters;
            caption.Text = text;
            list.Items.Clear();
            foreach (Filter filter in filters)
                list.Items.Add(new ListViewItem(new[] { filter.Name, filter.Description }) { Tag = filter, Checked = filter.Enabled });
        }

        public void ContextMenuHide()
        {
            menu.Close();
        }

        private void AddFilter()
        {
            Filter filter = new Filter();
            FilterEditor editor = new FilterEditor(filter, false, ShowScopeControls) { ExistingNames = Filters.Select(f => f.Name).ToList() };
            if (editor.ShowDialog(this) != DialogResult.OK)
                return;
            Filters.Add(filter);
            Initialaze(Filters, caption.Text, false);
            OnFiltersChanged();
        }

        private void EditFilter()
        {
            if (list.SelectedItems.Count == 0)
                return;
            Filter filter = (Filter)list.SelectedItems[0].Tag;
            FilterEditor editor = new FilterEditor(filter, false, ShowScopeControls) { ExistingNames = Filters.Where(f => f != filter).Select(f => f.Name).ToList() };
            if (editor.ShowDialog(this) != DialogResult.OK)
                return;
            Initialaze(Filters, caption.Text, false);
            OnFiltersChanged();
        }

        private void RemoveFilter()
        {
            if (list.SelectedItems.Count == 0)
                return;
            Filters.Remove((Filter)list.SelectedItems[0].Tag);
            Initialaze(Filters, caption.Text, false);
            OnFiltersChanged();
        }

        private void OnFiltersChanged()
        {
            if (FiltersChangedEvent != null)
                FiltersChangedEvent();
        }
    }

    /// <summary>A dialog of text boxes with OK and Cancel; OK runs the check, which may keep it open.</summary>
    public class SimpleEditorForm : Form
    {
        private readonly TableLayoutPanel fields = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, AutoScroll = true };

        public SimpleEditorForm(string title)
        {
            Text = title;
            Width = 460;
            Height = 300;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            Button ok = new Button { Text = "OK" };
            ok.Click += (s, e) =>
            {
                string message = Check();
                if (message != null)
                {
                    MessageBox.Show(this, message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                DialogResult = DialogResult.OK;
            };
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            AcceptButton = ok;
            CancelButton = cancel;
            Controls.Add(fields);
            Controls.Add(buttons);
        }

        protected TextBox AddField(string label, string value, bool multiline)
        {
            TextBox box = new TextBox { Text = value ?? string.Empty, Width = 300, Multiline = multiline, Height = multiline ? 100 : 20 };
            fields.Controls.Add(new Label { Text = label, AutoSize = true });
            fields.Controls.Add(box);
            return box;
        }

        /// <summary>Null when the values may be taken, else what is wrong.</summary>
        protected virtual string Check()
        {
            return null;
        }
    }

    /// <summary>Edits one filter: its name, description, log, event ids and, with scope, its computer.</summary>
    public class FilterEditor : SimpleEditorForm
    {
        private readonly Filter filter;
        private readonly TextBox name, description, eventLog, eventIds, computer;

        public FilterEditor(Filter filter, bool isBasicMode, bool showScope) : base("Filter")
        {
            this.filter = filter;
            name = AddField("Name", filter.Name, false);
            description = AddField("Description", filter.Description, false);
            eventLog = AddField("Event log", filter.EventLog, false);
            eventIds = AddField("Event IDs", string.Join(",", filter.EventID), false);
            computer = showScope && !isBasicMode ? AddField("Computer", filter.Computer, false) : null;
        }

        /// <summary>The other filters' names; the filter's name must differ from them.</summary>
        public List<string> ExistingNames { get; set; } = new List<string>();

        public void SetTitle(string title)
        {
            Text = title;
        }

        protected override string Check()
        {
            string newName = name.Text.Trim();
            if (newName.Length == 0)
                return "Give the filter a name.";
            if (ExistingNames.Contains(newName))
                return "A filter of that name exists.";
            List<int> ids = new List<int>();
            foreach (string id in eventIds.Text.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int value;
                if (!int.TryParse(id, out value))
                    return "The event IDs are numbers, separated by commas.";
                ids.Add(value);
            }
            filter.Name = newName;
            filter.Description = description.Text;
            filter.EventLog = eventLog.Text.Trim().Length == 0 ? "*" : eventLog.Text.Trim();
            filter.EventID = ids;
            filter.Flags = ids.Count > 0 ? filter.Flags | FilterFlags.FLT_EVENTID : filter.Flags & ~FilterFlags.FLT_EVENTID;
            if (computer != null)
            {
                filter.Computer = computer.Text.Trim();
                filter.Flags = filter.Computer.Length > 0 ? filter.Flags | FilterFlags.FLT_COMPUTER : filter.Flags & ~FilterFlags.FLT_COMPUTER;
            }
            return null;
        }
    }

    /// <summary>Asks for a new mail address that is not in the list yet (the list's are lower case and trimmed).</summary>
    public class MailAddressForm : SimpleEditorForm
    {
        private readonly List<MailAddress> existing;
        private readonly TextBox address;

        public MailAddressForm(List<MailAddress> existing) : base("Mail address")
        {
            this.existing = existing;
            address = AddField("Address", string.Empty, false);
        }

        public string MailAddress { get; private set; }

        protected override string Check()
        {
            string text = address.Text.Trim();
            int at = text.IndexOf('@');
            if (at <= 0 || at == text.Length - 1)
                return "The address is not valid.";
            if (existing.Any(m => m.Mail == text.ToLower()))
                return "The address is in the list.";
            MailAddress = text;
            return null;
        }
    }

    /// <summary>Edits the subject and body of a rule's alert mail (words written %Word%, CustomAlertTemplateAvalibleWords).</summary>
    public class AlertTemplateEditor : SimpleEditorForm
    {
        private readonly TextBox subject, body;

        public AlertTemplateEditor() : base("Alert template")
        {
            subject = AddField("Subject", string.Empty, false);
            body = AddField("Body", string.Empty, true);
        }

        public string TemplateSubject
        {
            get { return subject.Text; }
            set { subject.Text = value; }
        }

        public string TemplateBody
        {
            get { return body.Text; }
            set { body.Text = value; }
        }
    }
}
