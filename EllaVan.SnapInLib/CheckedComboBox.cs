// Part of EllaVan.SnapInLib, missing from the tree and written from its callers (156 report filters): a
// list of values each of which may be checked, for a report parameter that takes several values.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace EllaVan.SnapInLib
{
    public class CheckedComboBoxItem
    {
        public string Text { get; set; }

        public string Value { get; set; }

        public bool Checked { get; set; }

        public override string ToString()
        {
            return Text;
        }
    }

    /// <summary>A control that holds checkable values (Values) and tells when a check changes.</summary>
    public interface ICheckedComboBoxDataSource
    {
        List<CheckedComboBoxItem> Values { get; }

        event EventHandler ValueChangedEvent;
    }

    /// <summary>Shows Values as a checked list once the control is created; checking an item checks its value.</summary>
    public class CheckedComboBox : CheckedListBox, ICheckedComboBoxDataSource
    {
        private readonly List<CheckedComboBoxItem> values = new List<CheckedComboBoxItem>();

        public CheckedComboBox()
        {
            CheckOnClick = true;
            Height = 60;
        }

        public List<CheckedComboBoxItem> Values
        {
            get { return values; }
        }

        public event EventHandler ValueChangedEvent;

        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            Items.Clear();
            foreach (CheckedComboBoxItem item in values)
                Items.Add(item, item.Checked);
        }

        protected override void OnItemCheck(ItemCheckEventArgs e)
        {
            base.OnItemCheck(e);
            ((CheckedComboBoxItem)Items[e.Index]).Checked = e.NewValue == CheckState.Checked;
            if (ValueChangedEvent != null)
                ValueChangedEvent(this, EventArgs.Empty);
        }
    }
}
