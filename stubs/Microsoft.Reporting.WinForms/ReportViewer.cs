// Stands in for Microsoft.Reporting.WinForms.ReportViewer (SQL Server Reporting Services viewer control,
// Windows only; not served). Called members only. In remote mode RefreshReport asks the report server
// at ServerReport.ReportServerUrl for the report through URL access over HTTP (rendered as HTML) and
// shows the answer as text; a failure raises ReportError with the exception. Local reports are not
// rendered.
using System;
using System.Net;
using System.Windows.Forms;

namespace Microsoft.Reporting.WinForms
{
    public enum ProcessingMode { Local, Remote }

    public delegate void HyperlinkEventHandler(object sender, HyperlinkEventArgs e);

    public delegate void ReportErrorEventHandler(object sender, ReportErrorEventArgs e);

    public class ReportViewer : UserControl
    {
        private readonly TextBox output = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill };

        public ReportViewer()
        {
            Controls.Add(output);
            Reset();
        }

        public ProcessingMode ProcessingMode { get; set; }

        public ServerReport ServerReport { get; private set; }

        public LocalReport LocalReport { get; private set; }

        public bool ShowFindControls { get; set; }

        /// <summary>The text shown for the last refresh (the rendered report or the error).</summary>
        public string RenderedText { get { return output.Text; } }

        public event HyperlinkEventHandler Hyperlink;

        public event ReportErrorEventHandler ReportError;

        public void Reset()
        {
            ServerReport = new ServerReport();
            LocalReport = new LocalReport();
            output.Text = string.Empty;
        }

        public void RefreshReport()
        {
            if (ProcessingMode != ProcessingMode.Remote)
                return;
            try
            {
                output.Text = ServerReport.Render("HTML4.0");
            }
            catch (Exception ex)
            {
                output.Text = ex.Message;
                ReportErrorEventArgs args = new ReportErrorEventArgs(ex);
                if (ReportError != null)
                    ReportError(this, args);
            }
        }

        protected void OnHyperlink(HyperlinkEventArgs e)
        {
            if (Hyperlink != null)
                Hyperlink(this, e);
        }
    }

    public class HyperlinkEventArgs : EventArgs
    {
        public HyperlinkEventArgs(string hyperlink)
        {
            Hyperlink = hyperlink;
        }

        public string Hyperlink { get; private set; }

        public bool Cancel { get; set; }
    }

    public class ReportErrorEventArgs : EventArgs
    {
        public ReportErrorEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; private set; }

        public bool Handled { get; set; }
    }

    /// <summary>An error the report server answered with; ErrorCode is the server's code (rsItemNotFound, …).</summary>
    public class ReportServerException : Exception
    {
        public ReportServerException(string message, string errorCode, Exception inner) : base(message, inner)
        {
            ErrorCode = errorCode;
        }

        public string ErrorCode { get; private set; }
    }
}
