// Part of EllaVanLib, missing from the tree and written from its callers (004 EventManager): the
// progress window that runs a long task (ILongTask) and shows its progress; its plainest working
// form, only the members the callers use.
using System;
using System.Threading;
using System.Windows.Forms;

namespace EllaVanLib
{
    /// <summary>A job run under a ProgressBarF: RunTask does the work, CancelTask asks it to stop.</summary>
    public interface ILongTask
    {
        void RunTask();
        void CancelTask();
    }

    public class ProgressBarF : Form
    {
        /// <summary>When set, the progress is also published to shared memory under pbar_Export_Data_Variable_Name.</summary>
        public static bool ExportToSharedMemory_Progress;

        public string pbar_Export_Data_Variable_Name;
        public int min;
        public int max;
        public int current;
        public string title;
        public string currentText;
        public bool doCancel;

        readonly ProgressBar bar = new ProgressBar { Dock = DockStyle.Top };
        readonly Label label = new Label { Dock = DockStyle.Top, AutoSize = false, Height = 20 };
        readonly Button cancel = new Button { Text = "Cancel", Dock = DockStyle.Bottom };
        readonly bool quiet;
        ILongTask task;

        public ProgressBarF() : this(false) { }

        /// <summary>A quiet bar runs its task without showing a window.</summary>
        public ProgressBarF(bool quiet)
        {
            this.quiet = quiet;
            Width = 400;
            Height = 120;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            Controls.Add(cancel);
            Controls.Add(label);
            Controls.Add(bar);
            cancel.Click += (s, e) => { doCancel = true; task?.CancelTask(); };
        }

        /// <summary>Runs the task on a worker thread; shows the window (modal) until it completes.</summary>
        public void Do(ILongTask longTask)
        {
            task = longTask;
            Text = title;
            label.Text = currentText;
            bar.Minimum = min;
            bar.Maximum = Math.Max(max, min);
            var worker = new Thread(() =>
            {
                try { longTask.RunTask(); }
                finally { Complete(); }
            }) { IsBackground = true };
            if (quiet)
            {
                worker.Start();
                worker.Join();
                return;
            }
            Shown += (s, e) => worker.Start();
            ShowDialog();
        }

        public void Complete()
        {
            if (quiet || !IsHandleCreated) return;
            BeginInvoke((Action)Close);
        }

        public void ShowTitle(string text) => OnUi(() => Text = title = text);

        public void ShowProgress(int value) => OnUi(() =>
        {
            current = value;
            bar.Maximum = Math.Max(max, min);
            bar.Value = Math.Max(bar.Minimum, Math.Min(value, bar.Maximum));
        });

        public void ShowProgress(string text) => OnUi(() => label.Text = currentText = text);

        public void ShowProgress(int value, string text)
        {
            ShowProgress(value);
            ShowProgress(text);
        }

        void OnUi(Action action)
        {
            if (quiet || !IsHandleCreated) { try { action(); } catch (Exception) { } return; }
            if (InvokeRequired) BeginInvoke(action); else action();
        }
    }
}
