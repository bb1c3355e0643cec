using Ellavan.ADA.Common.IO;
using System;
using System.IO;
using FileHelper = Ellavan.Common.Services.IO.FileHelper;

/// <summary>
/// Represens a buffer info that is stored in a local disk storage.
/// </summary>
internal sealed class BookmarkFileBuffer : IBufferContextInfo, IDisposable
{
    private bool isBookmarkReaded;

    private FileStream _stream;

    private long _position;

    // Context name.
    private string _name;

    // Buffer file path.
    private string _path;

    /// <summary>
    /// Initializes a new instance of the <see cref="BookmarkFileBuffer"/> class.
    /// </summary>
    /// <param name="directoryPath">Full path to the buffer file directory.</param>
    /// <param name="name">Context buffer name.</param>
    public BookmarkFileBuffer(string directoryPath, string name)
    {
        // The unmodified name is kept as the context name, so error messages and GetBaseName
        // report what the caller passed in.
        this.SetName(name);

        // Clear invalid file name chars.
        foreach (char invalidFileNameChar in Path.GetInvalidFileNameChars())
        {
            // Every invalid file name character is removed, so "a/b" becomes "ab", and two names
            // that differ only in such characters share one file.
            name = name.Replace(invalidFileNameChar.ToString(), String.Empty);
        }

        // A name made only of invalid characters ends up empty, and an empty or null name cannot
        // form a file path.
        if (String.IsNullOrEmpty(name))
        {
            throw new ArgumentException(String.Format("Given buffer name '{0}' is not a valid file name.", this.GetBaseName()));
        }

        this.SetPath(Path.Combine(directoryPath, string.Format("{0}.{1}", name, ResourceStrings.GetString(-1403072296))));
    }

    /// <summary>
    /// Returns an object representing the context name.
    /// </summary>
    public string GetBaseName()
    {
        return this._name;
    }

    /// <summary>
    /// Sets an object representing the context name.
    /// </summary>
    private void SetName(string name)
    {
        this._name = name;
    }

    /// <summary>
    /// Gets an object representing the buffer file path.
    /// </summary>
    private string GetPath()
    {
        return this._path;
    }

    /// <summary>
    /// Sets an object representing the buffer file path.
    /// </summary>
    private void SetPath(string path)
    {
        this._path = path;
    }

    /// <summary>
    /// Returns a stream corresponding to the buffer file.
    /// </summary>
    private Stream GetStream()
    {
        if (this._stream == null)
        {
            // The stream is opened once and reused for both reads and writes. OpenOrCreate creates
            // the file on first use, and ReadWrite sharing lets other handles open it at the same
            // time.
            this._stream = new FileStream(this.GetPath(), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
        }

        return this._stream;
    }

    /// <summary>
    /// Gets a bookmark stored in the buffer file.
    /// </summary>
    public Ellavan.Common.Services.IO.Bookmark Bookmark
    {
        // The file is read only on the first get. After that the in-memory position is returned,
        // so changes made to the file by anything else are not seen.
        get
        {
            // Read bookmark only one time...
            if (!this.isBookmarkReaded)
            {
                this.ReadBookmark();
                this.isBookmarkReaded = true;
            }

            return new Ellavan.Common.Services.IO.Bookmark(this._position);
        }

        set
        {
            this._position = value.Position;
            // Every set rewrites the file at once, so the stored position survives a restart.
            this.WriteBookmark(this._position); // write to disk
        }
    }

    /// <summary>
    /// Reads a bookmark.
    /// </summary>
    private void ReadBookmark()
    {
        // A missing file leaves the position at zero.
        if (File.Exists(this.GetPath()))
        {
            // Read a bookmark from buffer file.
            string content = String.Empty;
            // The wrapper keeps the shared stream open when the reader is disposed.
            using (var sr = new StreamReader(new Ellavan.Common.Services.IO.NonDisposableStreamWrapper(this.GetStream())))
            {
                content = sr.ReadLine();
            }

            // Empty or non-numeric content makes TryParse set the position to zero instead of
            // throwing.
            long.TryParse(content, out this._position);
        }
    }

    /// <summary>
    /// Writes a bookmark to buffer file.
    /// </summary>
    /// <param name="position">A bookmark's value.</param>
    private void WriteBookmark(long position)
    {
        // Truncate bookmark file.
        this.GetStream().SetLength(0);
        // The file is truncated first so a shorter number cannot leave stray digits from a longer
        // one, for example writing 9 after 123.
        using (var sw = new StreamWriter(new Ellavan.Common.Services.IO.NonDisposableStreamWrapper(this.GetStream())))
        {
            // AutoFlush pushes the text to the file before the wrapper is disposed, because the
            // underlying stream stays open.
            sw.AutoFlush = true;
            sw.WriteLine(String.Format("{0}", position.ToString()));
        }
    }

    /// <summary>
    /// Removes all buffer io.
    /// </summary>
    public void DeleteFile()
    {
        // The stream is closed before deleting because it holds the file open.
        this.Dispose();

        // Delete bookmark file.
        FileHelper.DeleteFileSafe(this.GetPath());
    }

    /// <summary>
    /// Frees up all resources scoped by period of usage insances of this class.
    /// </summary>
    public void Dispose()
    {
        // _stream is not reset to null, so any stream access after Dispose uses the closed stream.
        if (this._stream != null)
        {
            this._stream.Dispose();
        }
    }
}
