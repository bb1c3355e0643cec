// Part of EllaVan.SnapInLib, missing from the tree and written from its callers, the change-reporter
// providers' session importers (093, 027 SessionImporterController): the page that lists a managed
// object's sessions on disk, those already in the reporting database (imported) and the rest
// (available); the user moves sessions between the lists and applies. The controller handles the events.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace EllaVan.SnapInLib
{
    public class SessionImporterUserControl : UserControl
    {
        /// <summary>The items of one of the page's lists; a session added as any object is shown by its text.</summary>
        public class SessionList : IEnumerable
        {
            private readonly ListView view;

            internal SessionList(ListView view)
            {
                this.view = view;
            }

            public int Count
            {
                get { return view.Items.Count; }
            }

            public void Add(object session)
            {
                view.Items.Add(new ListViewItem(session.ToString()) { Tag = session });
            }

            public void Clear()
            {
                view.Items.Clear();
            }

            public IEnumerator GetEnumerator()
            {
                return view.Items.GetEnumerator();
            }
        }

        private readonly CheckBox importEnabled = new CheckBox { Text = "Import sessions into the reporting database", Location = new Point(3, 3), AutoSize = true };
        private readonly ListView available = new ListView { View = System.Windows.Forms.View.List, Location = new Point(3, 50), Size = new Size(220, 200) };
        private readonly ListView imported = new ListView { View = System.Windows.Forms.View.List, Location = new Point(310, 50), Size = new Size(220, 200) };
        private readonly Button addButton = new Button { Text = ">", Location = new Point(235, 100), Width = 60 };
        private readonly Button removeButton = new Button { Text = "<", Location = new Point(235, 140), Width = 60 };
        private readonly Button applyButton = new Button { Text = "Apply", Location = new Point(374, 260) };
        private readonly Button resetButton = new Button { Text = "Reset", Location = new Point(455, 260) };

        public SessionImporterUserControl()
        {
            Controls.AddRange(new Control[]
            {
                importEnabled, new Label { Text = "Available sessions:", Location = new Point(3, 30), AutoSize = true }, available,
                new Label { Text = "Imported sessions:", Location = new Point(310, 30), AutoSize = true }, imported,
                addButton, removeButton, applyButton, resetButton
            });
            AvailableSessions = new SessionList(available);
            ImportedSessions = new SessionList(imported);
            addButton.Click += delegate { Move(available, imported); };
            removeButton.Click += delegate { Move(imported, available); };
            applyButton.Click += delegate { Raise(ApplyButtonClicked); };
            resetButton.Click += delegate { Raise(ResetButtonClicked); };
            importEnabled.CheckedChanged += delegate { Raise(SessionImportEnabledCheckedChanged); };
        }

        public event EventHandler ApplyButtonClicked;
        public event EventHandler ResetButtonClicked;
        public event EventHandler SessionImportEnabledCheckedChanged;

        /// <summary>The controller that fills the page and handles its events.</summary>
        public object Controller { get; set; }

        public bool SessionImportEnabled
        {
            get { return importEnabled.Checked; }
            set { importEnabled.Checked = value; }
        }

        public SessionList AvailableSessions { get; }
        public SessionList ImportedSessions { get; }
        /// <summary>The sessions of each list as they were loaded, to tell what the user changed.</summary>
        public ArrayList InitialAvailableSessions { get; } = new ArrayList();
        public ArrayList InitialImportedSessions { get; } = new ArrayList();

        /// <summary>Marks the sessions whose place the user changed since they were loaded.</summary>
        public void SetIcons()
        {
            foreach (ListViewItem item in imported.Items)
                item.ForeColor = InitialImportedSessions.Contains(item.Tag ?? item.Text) ? SystemColors.WindowText : Color.Blue;
            foreach (ListViewItem item in available.Items)
                item.ForeColor = InitialAvailableSessions.Contains(item.Tag ?? item.Text) ? SystemColors.WindowText : Color.Blue;
        }

        private void Move(ListView from, ListView to)
        {
            foreach (ListViewItem item in new List<ListViewItem>(System.Linq.Enumerable.Cast<ListViewItem>(from.SelectedItems)))
            {
                from.Items.Remove(item);
                to.Items.Add(item);
            }
            SetIcons();
        }

        private void Raise(EventHandler handler)
        {
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }
}
