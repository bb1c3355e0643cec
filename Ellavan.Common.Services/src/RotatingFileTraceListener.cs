#define TRACE
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Ellavan.Common.Services;
using Ellavan.Common.Services.IO;
using Ellavan.Common.Services.Tracing;

/// <summary>
/// Trace listener that writes data to a text file. The listener has autobackup functionality.
/// </summary>
internal sealed class RotatingFileTraceListener : TraceListener
{
    #region Fields

    private readonly string folder;
    private TextWriterTraceListener textWriterTraceListener;
    private readonly AutoBackupTraceFilesManager backupFileManager;
    private volatile string fileName = string.Empty;
    private static int delayCounter;
    /// <summary>
    /// Both limits start at int.MaxValue, so no rotation or pruning happens until a settings loader
    /// supplies real values.
    /// </summary>
    private volatile int logSize = 2147483647;// 2147483647
    private volatile int filesCount = 2147483647;// 2147483647
    private TracingSettingsLoader settingsLoader;

    #endregion

    #region Construction

    /// <summary>
    /// Initializes a new instance of the <see cref="RotatingFileTraceListener"/> class.
    /// </summary>
    /// <param name="serviceFolder">The folder.</param>
    /// <param name="backupFileManager">The backup file manager.</param>
    public RotatingFileTraceListener(string serviceFolder, AutoBackupTraceFilesManager backupFileManager)
    {
        this.folder = serviceFolder;
        this.backupFileManager = backupFileManager;
        // Starting at the threshold means the size check runs on the first write after the file is
        // opened. After that it runs once every 500 writes. The counter is static, so all
        // instances share it.
        delayCounter = 500;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Sets the settings loader and applies its settings.
    /// </summary>
    /// <param name="settingsLoader">The settings loader.</param>
    public void SetSettingsLoader(TracingSettingsLoader settingsLoader)
    {
        this.settingsLoader = settingsLoader;
        // The settings are applied at once so that the limits take effect before the next periodic
        // check.
        ApplyTracingSettings();
    }

    /// <summary>
    /// Applies the tracing settings.
    /// </summary>
    private void ApplyTracingSettings()
    {
        // Without a loader, the current limits and trace level stay as they are.
        if (settingsLoader == null)
        {
            return;
        }
        // The settings are re-read at every periodic check, so changes to the settings file take
        // effect while the service runs.
        var settings = settingsLoader.GetSettings();
        logSize = settings.LogSize;
        filesCount = settings.FilesCount;
        TraceHelper.TraceLevel = settings.Level;

        // This call re-enters Trace, which may reach this listener again. The fields have already
        // been updated by then.
        Trace.TraceInformation("The tracing is configured by settings file. logSize = {0}, filesCount = {1}, level = {2}", logSize, filesCount, settings.Level);
    }

    /// <summary>
    /// Writes trace information, a message, without writing a complete line terminator.
    /// </summary>
    /// <param name="message">The message.</param>
    public override void Write(string message)
    {
        // PrepareWriter must run first. It creates the writer on the first call, and it may swap
        // the file before the message is written.
        PrepareWriter();
        this.textWriterTraceListener.Write(message);
    }

    /// <summary>
    /// Writes trace information, a message, followed by a complete line terminator.
    /// </summary>
    /// <param name="message">The message.</param>
    public override void WriteLine(string message)
    {
        PrepareWriter();
        this.textWriterTraceListener.WriteLine(message.Encrypt());
    }

    /// <summary>
    /// Prepares the writer and moves the log file aside when it has grown too large.
    /// </summary>
    public void PrepareWriter()
    {
        if (string.IsNullOrEmpty(this.fileName))
        {
            this.fileName = this.backupFileManager.CreateFilePath();
            this.textWriterTraceListener = new TextWriterTraceListener(this.fileName);
        }
        else
        {
            delayCounter += 1;
            if (delayCounter < 500)
            {
                return;
            }

            delayCounter = 0;
            ApplyTracingSettings();
            // LogSize is in megabytes. The 1024L factor makes the product long, so large settings
            // cannot overflow int. For example, 10 gives 10 * 1024 * 1024 = 10485760 bytes.
            FileInfo fi = new FileInfo(this.fileName);
            if (fi.Length <= this.logSize * 1024L * 1024)
            {
                return;
            }

            // The writer must be disposed before File.Move, because the open handle would keep the
            // file from being moved. A new writer is then opened at the same path, which starts an
            // empty file.
            string text = this.backupFileManager.CreateFilePathWithTime();
            this.textWriterTraceListener.Dispose();
            this.textWriterTraceListener = null;
            File.Move(this.fileName, text);
            this.textWriterTraceListener = new TextWriterTraceListener(this.fileName);

            // Archiving runs on its own thread so that the caller writing a trace line does not
            // wait for compression.
            StartArchive(text);
        }
    }

    /// <summary>
    /// Starts archiving of the moved file on a separate thread.
    /// </summary>
    /// <param name="fName">The path of the moved file.</param>
    protected void StartArchive(string fName)
    {
        // Each rotation starts a new thread that handles the path it was given.
        ArchiveJob job = new ArchiveJob();
        job.Listener = this;
        job.FilePath = fName;
        Thread thread = new Thread(new ThreadStart(job.Run));
        thread.Start();
    }

    /// <summary>
    /// Compresses the specified file into the service folder and deletes the original.
    /// </summary>
    /// <param name="filePath">The path of the file.</param>
    protected void ArchiveFile(string filePath)
    {
        // Failures are traced rather than thrown, because this runs on a background thread with no
        // caller to receive the exception.
        try
        {
            var fileNameWithOutExtension = Path.GetFileNameWithoutExtension(filePath);
            var diagFileEndPath = Path.Combine(this.folder, fileNameWithOutExtension + ".zip");
            // The archive is built in a temporary file and only moved into the service folder when
            // complete. File.Move fails if a zip with the same name already exists. The original
            // log is deleted only after the move succeeds.
            var tmpDiagFilePath = Path.GetTempFileName();
            CompressedFile.ZipCompess(filePath, tmpDiagFilePath);
            File.Move(tmpDiagFilePath, diagFileEndPath);
            File.Delete(filePath);
            Trace.TraceInformation("The file {0} was successfully compressed", filePath ?? string.Empty);
        }
        catch (Exception ex)
        {
            Trace.TraceError("An error has occurred during job for archiving files: {0}", ex.ToString());
        }
    }

    /// <summary>
    /// Applies the retention to the archived files.
    /// </summary>
    protected void ApplyRetention()
    {
        try
        {
            // Retention receives the configured number of files to keep.
            this.backupFileManager.Retention(this.filesCount);
        }
        catch (Exception ex)
        {
            Trace.TraceError("An error has occurred during job for retention: {0}", ex.ToString());
        }
    }

    /// <summary>
    /// Disposes the specified dispose.
    /// </summary>
    /// <param name="dispose">if set to <c>true</c> [dispose].</param>
    protected override void Dispose(bool dispose)
    {
        // The writer reference is cleared so that the null-checked overloads below stop writing
        // after disposal.
        if (dispose)
        {
            if (this.textWriterTraceListener != null)
            {
                this.textWriterTraceListener.Dispose();
            }

            this.textWriterTraceListener = null;
        }
    }

    /// <summary>
    /// When overridden in a derived class, closes the output stream so that it no longer receives tracing or debugging output.
    /// </summary>
    public override void Close()
    {
        // Close does not clear the writer reference, unlike Dispose.
        if (this.textWriterTraceListener != null)
        {
            this.textWriterTraceListener.Close();
        }
    }

    /// <summary>
    ///  Flushes the output buffer.
    /// </summary>
    public override void Flush()
    {
        if (this.textWriterTraceListener != null)
        {
            this.textWriterTraceListener.Flush();
        }
    }

    /// <summary>
    ///  Emits or displays a message and a stack trace for an assertion that always fails.
    /// </summary>
    /// <param name="message">The message.</param>
    public override void Fail(string message)
    {
        // These overloads skip PrepareWriter. They write nothing until a string Write or WriteLine
        // has created the writer, and they do not trigger rotation.
        if (this.textWriterTraceListener != null)
        {
            this.textWriterTraceListener.Fail(message);
        }
    }

    /// <summary>
    /// Emits or displays messages and a stack trace for an assertion that always fails.
    /// </summary>
    /// <param name="message">The message.</param>
    /// <param name="detailMessage">The detail message.</param>
    public override void Fail(string message, string detailMessage)
    {
        if (this.textWriterTraceListener != null)
        {
            this.textWriterTraceListener.Fail(message, detailMessage);
        }
    }

    ///  <summary>
    ///  Writes the value of the object's ToString method to the listener you create when you implement the TraceListener class.
    ///  </summary>
    ///  <param name="o">An <see cref="T:System.Object"></see> whose fully qualified class name you want to write.</param>
    public override void Write(object o)
    {
        if (this.textWriterTraceListener != null)
        {
            this.textWriterTraceListener.Write(o);
        }
    }

    ///  <summary>
    ///  Writes a category name and the value of the object's ToString method to the listener you create when you implement the TraceListener class.
    ///  </summary>
    ///  <param name="message">A message to write. </param>
    ///  <param name="category">A category name used to organize the output.</param>
    public override void Write(string message, string category)
    {
        if (this.textWriterTraceListener != null)
        {
            this.textWriterTraceListener.Write(message, category);
        }
    }

    ///  <summary>
    ///  Writes a category name and the value of the object's ToString method to the listener you create when you implement the TraceListener class.
    ///  </summary>
    ///  <param name="o">An <see cref="T:System.Object"></see> whose fully qualified class name you want to write.</param>
    ///  <param name="category">A category name used to organize the output.</param>
    public override void Write(object o, string category)
    {
        if (this.textWriterTraceListener != null)
        {
            this.textWriterTraceListener.Write(o, category);
        }
    }

    ///  <summary>
    ///  Writes the value of the object's ToString method to the listener you create when you implement the TraceListener class,
    ///   followed by a line terminator.
    ///  </summary>
    ///  <param name="o">An <see cref="T:System.Object"></see> whose fully qualified class name you want to write.</param>
    public override void WriteLine(object o)
    {
        if (this.textWriterTraceListener != null)
        {
            this.textWriterTraceListener.WriteLine(o);
        }
    }

    ///  <summary>
    ///  Writes a category name and the value of the object's ToString method to the listener you create 
    ///  when you implement the TraceListener class, followed by a line terminator.
    ///  </summary>
    ///  <param name="message">A message to write.</param>
    ///  <param name="category">A category name used to organize the output.</param>
    public override void WriteLine(string message, string category)
    {
        if (this.textWriterTraceListener != null)
        {
            this.textWriterTraceListener.WriteLine(message, category);
        }
    }

    ///  <summary>
    ///  Writes a category name and the value of the object's ToString method to the listener you create 
    ///  when you implement the TraceListener class, followed by a line terminator.
    ///  </summary>
    ///  <param name="o">An <see cref="T:System.Object"></see> whose fully qualified class name you want to write.</param>
    ///  <param name="category">A category name used to organize the output.</param>
    public override void WriteLine(object o, string category)
    {
        if (this.textWriterTraceListener != null)
        {
            this.textWriterTraceListener.WriteLine(o, category);
        }
    }

    #endregion

    /// <summary>
    /// Archives a moved log file and applies the retention.
    /// </summary>
    private sealed class ArchiveJob
    {
        public RotatingFileTraceListener Listener;
        public string FilePath;

        /// <summary>
        /// Runs the job.
        /// </summary>
        internal void Run()
        {
            // Archiving comes first so the just-created zip exists when retention counts files.
            Listener.ArchiveFile(FilePath);
            Listener.ApplyRetention();
        }
    }
}
