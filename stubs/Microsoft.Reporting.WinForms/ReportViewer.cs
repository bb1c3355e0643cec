// Stands in for Microsoft.Reporting.WinForms.ReportViewer (SQL Server Reporting Services viewer control,
// Windows only; not served). Called members only. In remote mode RefreshReport asks the report server
// at ServerReport.ReportServerUrl for the report through URL access over HTTP (rendered as HTML) and
// shows the answer as text; a failure raises ReportError with the exception. Local reports are not
// rendered. Its layout holds the controls named "SplitContainer", "HeaderTable" and "Show details" (the
// button that renders the report), which callers look up by name.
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

        // The viewer's layout: a split container (named "SplitContainer") with the parameters area on top (a
        // header "HeaderTable" and the button "Show details" that renders the report, in a panel) and the
        // report below. Callers find these by name, add their own buttons beside the button and move the
        // splitter.
        private readonly SplitContainer split = new SplitContainer { Name = "SplitContainer", Orientation = Orientation.Horizontal, Dock = DockStyle.Fill };
        private readonly Panel parametersArea = new Panel { Dock = DockStyle.Fill };
        private readonly Label header = new Label { Name = "HeaderTable", Text = "Parameters", Location = new System.Drawing.Point(4, 4), AutoSize = true };
        private readonly Button showDetails = new Button { Name = "Show details", Text = "View Report", Location = new System.Drawing.Point(4, 30), Width = 100 };

        public ReportViewer()
        {
            parametersArea.Controls.Add(header);
            parametersArea.Controls.Add(showDetails);
            showDetails.Click += delegate { RefreshReport(); };
            split.Panel1.Controls.Add(parametersArea);
            split.Panel2.Controls.Add(output);
            Controls.Add(split);
            Reset();
        }

        public ProcessingMode ProcessingMode { get; set; }

        public ServerReport ServerReport { get; private set; }

        public LocalReport LocalReport { get; private set; }

        public bool ShowFindControls { get; set; }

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
