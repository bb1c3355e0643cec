// Part of EllaVanLib, missing from the tree and written from its caller (156 SqlServerConnector): runs a
// job on a worker thread while a wait window shows its text, and returns when the job is done.
using System;
using System.Threading;
using System.Windows.Forms;

namespace EllaVanLib.BackgroundWork
{
    public interface IBackgroundWorker<T>
    {
        void ShowWaitProgress(string caption, string text, IWin32Window owner);

        /// <summary>Runs work on args; an exception of the job is thrown again here.</summary>
        void DoWork(Action<T> work, T args);
    }

    public static class BackgroundWorkerCreator
    {
        public static IBackgroundWorker<T> Create<T>()
        {
            return new WaitingBackgroundWorker<T>();
        }

        private sealed class WaitingBackgroundWorker<T> : IBackgroundWorker<T>
        {
            private string caption;
            private string text;
            private IWin32Window owner;

            public void ShowWaitProgress(string caption, string text, IWin32Window owner)
            {
                this.caption = caption;
                this.text = text;
                this.owner = owner;
            }

            public void DoWork(Action<T> work, T args)
            {
                Exception error = null;
                Thread thread = new Thread(() =>
                {
                    try { work(args); }
                    catch (Exception ex) { error = ex; }
                });
                thread.IsBackground = true;
                if (caption == null && text == null)
                {
                    thread.Start();
                    thread.Join();
                }
                else
                {
                    using (Form wait = new Form { Text = caption, Width = 360, Height = 110, FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterParent, ControlBox = false })
                    {
                        wait.Controls.Add(new Label { Text = text, Dock = DockStyle.Fill, TextAlign = System.Drawing.ContentAlignment.MiddleCenter });
                        System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
                        timer.Tick += delegate { if (!thread.IsAlive) { timer.Stop(); wait.Close(); } };
                        wait.Shown += delegate { thread.Start(); timer.Start(); };
                        wait.ShowDialog(owner);
                    }
                    thread.Join();
                }
                if (error != null)
                    throw new InvalidOperationException(error.Message, error);
            }
        }
    }
}
