// Missing from the tree; written from its caller (FileLogWriter: constructor, WriteLine, Flush) and
// the files beside it that only it uses: the trace file openers (TraceFileOperators.cs) and the
// trace failure texts (ResourceStrings, Res/TraceDiagnostics.resx).
namespace Ellavan.CommonAPI.Diagnostics.TraceLogger
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Security;
    using System.Security.AccessControl;
    using Ellavan.CommonAPI.Interfaces;

    /// <summary>
    /// Appends trace lines to one file. The file is opened again when it was moved or deleted while
    /// open, or after a failure; once it reaches MaxFileSize it is renamed to "&lt;file&gt;.bak"
    /// (replacing the older backup) and a new file is started. A failure drops the message and is
    /// reported once to the debug output until a write succeeds again.
    /// </summary>
    public class ReopenableTraceListener : TraceListener
    {
        public const long MaxFileSize = 10 * 1024 * 1024;

        private static readonly DefaultTraceListener FailureOutput = new DefaultTraceListener();

        private readonly object _sync = new object();
        private readonly string _fileName;
        private readonly ITraceFileOperator _fileOperator;
        private StreamWriter _writer;
        private bool _failureReported;

        public ReopenableTraceListener(string fileName)
        {
            this._fileName = fileName;
            // The native opener passes long (\\?\) paths to Win32; elsewhere FileStream opens the file.
            this._fileOperator = Environment.OSVersion.Platform == PlatformID.Win32NT
                ? (ITraceFileOperator)new NativeTraceFileOpener()
                : new StandardTraceFileOpener();
        }

        public override void Write(string message)
        {
            this.WriteInternal(message, false);
        }

        public override void WriteLine(string message)
        {
            this.WriteInternal(message, true);
        }

        public override void Flush()
        {
            lock (this._sync)
            {
                try
                {
                    this._writer?.Flush();
                }
                catch (Exception error)
                {
                    this.CloseWriter();
                    this.ReportFailure(ResourceStrings.GetText4(), error);
                }
            }
        }

        public override void Close()
        {
            lock (this._sync)
            {
                this.CloseWriter();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.Close();
            }

            base.Dispose(disposing);
        }

        private void WriteInternal(string message, bool newLine)
        {
            lock (this._sync)
            {
                if (!this.PrepareWriter())
                {
                    return;
                }

                try
                {
                    if (newLine)
                        this._writer.WriteLine(message);
                    else
                        this._writer.Write(message);
                    this._failureReported = false;
                }
                catch (Exception error)
                {
                    // The next message opens the file again.
                    this.CloseWriter();
                    this.ReportFailure(ResourceStrings.GetText4(), error);
                }
            }
        }

        private bool PrepareWriter()
        {
            if (this._writer != null && !File.Exists(this._fileName))
            {
                // Moved or deleted while open: start a new file at the path.
                this.CloseWriter();
            }

            if (this._writer != null && this._writer.BaseStream.Length >= MaxFileSize)
            {
                this.CloseWriter();
                if (!this.RollOver())
                {
                    return false;
                }
            }

            if (this._writer == null)
            {
                try
                {
                    FileStream stream = this._fileOperator.OpenTraceFile(this._fileName, new FileSecurity());
                    this._writer = new StreamWriter(stream);
                    if (stream.Length >= MaxFileSize)
                    {
                        // An old file already at the limit is rolled over before the first line.
                        this.CloseWriter();
                        return this.RollOver() && this.PrepareWriter();
                    }
                }
                catch (Exception error)
                {
                    this.ReportFailure(error is UnauthorizedAccessException || error is SecurityException
                        ? ResourceStrings.GetText3()
                        : error is IOException ? ResourceStrings.GetText2() : ResourceStrings.GetText6(), error);
                    return false;
                }
            }

            return true;
        }

        private bool RollOver()
        {
            try
            {
                string backupFileName = this._fileName + ".bak";
                if (File.Exists(backupFileName))
                {
                    File.Delete(backupFileName);
                }

                File.Move(this._fileName, backupFileName);
                return true;
            }
            catch (Exception error)
            {
                this.ReportFailure(ResourceStrings.GetText5(), error);
                return false;
            }
        }

        private void CloseWriter()
        {
            try
            {
                this._writer?.Dispose();
            }
            catch (Exception)
            {
                // The stream is gone either way; what was buffered is lost.
            }

            this._writer = null;
        }

        private void ReportFailure(string reason, Exception error)
        {
            if (this._failureReported)
            {
                return;
            }

            this._failureReported = true;
            FailureOutput.WriteLine(string.Format(ResourceStrings.GetText1(), this._fileName, reason, error.Message));
        }
    }
}
