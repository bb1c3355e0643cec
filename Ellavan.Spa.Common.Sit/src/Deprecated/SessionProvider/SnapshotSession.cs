namespace Ellavan.Spa.Common.Sit.Deprecated.SessionProvider
{
    using System;

    /// <summary>
    /// Reader item states from Item Server.
    /// </summary>
    public class ItemServerSnapshotReader
    {
        private readonly string itemName;
        private readonly string serverName;

        /// <summary>
        /// Initializes a new instance of the <see cref="ItemServerSnapshotReader"/> class.
        /// </summary>
        /// <param name="itemName">Item wich state will be readed.</param>
        /// <param name="serverName">Item Server which contain item data.</param>
        /// <param name="snapshotDir">Local directory which will be used for cahcing.</param>
        /// <param name="fssf">Metadata about state in time file.</param>
        /// <param name="fileOpenWrapper"> Wrapper for file open for cahcing item state. </param>
        public ItemServerSnapshotReader(string itemName, string serverName, string snapshotDir, SystemSnapshotFile fssf, Action<Action> fileOpenWrapper = null)
        {
            // Only the item and server names are kept; the snapshot directory, file metadata and
            // open wrapper arguments are accepted but not stored, so this reader carries just the
            // two names.
            this.itemName = itemName;
            this.serverName = serverName;
        }

        /// <summary>
        /// Gets item name which stored on the Item Server.
        /// </summary>
        public string ItemName => this.itemName;

        /// <summary>
        /// Gets Item Server name.
        /// </summary>
        public string ServerName => this.serverName;
    }


    /// <summary>
    /// Represents a metadata about state in time file.
    /// </summary>
    [Serializable]
    public class SystemSnapshotFile
    {
        /// <summary>
        /// Acl file.
        /// </summary>
        public const int AclFile = 0;

        /// <summary>
        /// Folder file.
        /// </summary>
        public const int FolderFile = 1;

        /// <summary>
        /// FileType is a plain int with no range check; the AclFile and FolderFile constants above
        /// are the values the type defines, and the default constructor leaves it at 0, which
        /// equals AclFile.
        /// </summary>
        private int fileType;
        private string fileName;
        /// <summary>
        /// Starts at -1 so a file built without a count can be told apart from one holding zero
        /// objects; only the three-argument constructor or the setter replaces it.
        /// </summary>
        private int count = -1;

        /// <summary>
        /// Initializes a new instance of the <see cref="SystemSnapshotFile"/> class.
        /// </summary>
        public SystemSnapshotFile()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SystemSnapshotFile"/> class.
        /// </summary>
        /// <param name="fileName">System state file name.</param>
        /// <param name="type">State file type.</param>
        public SystemSnapshotFile(string fileName, int type)
        {
            // This constructor leaves Count at -1, meaning the object count is not known.
            this.fileName = fileName;
            this.fileType = type;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SystemSnapshotFile"/> class.
        /// </summary>
        /// <param name="fileName">System state file name.</param>
        /// <param name="type">State file type.</param>
        /// <param name="count">Count of objects in file.</param>
        public SystemSnapshotFile(string fileName, int type, int count)
        {
            // Count is stored as given, with no check, so callers may pass zero or a negative
            // value.
            this.fileName = fileName;
            this.fileType = type;
            this.count = count;
        }

        /// <summary>
        /// Gets or sets type of state in time file.
        /// </summary>
        public int FileType
        {
            get { return this.fileType; }
            set { this.fileType = value; }
        }

        /// <summary>
        /// Gets or sets state in time file name.
        /// </summary>
        public string FileName
        {
            get { return this.fileName; }
            set { this.fileName = value; }
        }

        /// <summary>
        /// Gets or sets count of objects in file.
        /// </summary>
        public int Count
        {
            get { return this.count; }
            set { this.count = value; }
        }
    }

    /// <summary>
    /// Represents a wrapper around file stream for system snapshot file which store data about single item.
    /// </summary>
    public class SystemSnapshotFileStream : System.IO.Stream
    {
        private readonly System.IO.Stream stream;
        private readonly SystemSnapshotFile systemSnapshotFile;

        /// <summary>
        /// Initializes a new instance of the <see cref="SystemSnapshotFileStream"/> class.
        /// </summary>
        /// <param name="systemSnapshotFile">Metadata about file.</param>
        /// <param name="stream">File stream.</param>
        public SystemSnapshotFileStream(SystemSnapshotFile systemSnapshotFile, System.IO.Stream stream)
        {
            // Both arguments are checked before any field is set, so a failed construction never
            // leaves a half-built wrapper; the stream is checked first, so when both are null the
            // stream error is the one thrown.
            if (stream == null)
                throw new ArgumentNullException(General.addStr("_^:XK }W-X!=L+K>GZ!BDI/BigHww==NpV!"));
            if (systemSnapshotFile == null)
                throw new ArgumentNullException(General.addStr("_^:XK }W-X!=Q#<KWf*@I6fCH|V!"));
    
            // The wrapper takes over the given stream: every member below forwards straight to it,
            // and Close closes it.
            this.stream = stream;
            this.systemSnapshotFile = systemSnapshotFile;
        }

        /// <summary>
        /// Gets metadata about file.
        /// </summary>
        public SystemSnapshotFile SystemSnapshotFile => this.systemSnapshotFile;

        /// <summary>
        /// Gets length of file or stream.
        /// </summary>
        public override long Length => this.stream.Length;

        /// <summary>
        /// Gets a value indicating whether the current stream supports reading.
        /// </summary>
        public override bool CanRead => this.stream.CanRead;

        /// <summary>
        /// Gets a value indicating whether the current stream supports seeking.
        /// </summary>
        public override bool CanSeek => this.stream.CanSeek;

        /// <summary>
        /// Gets a value indicating whether the current stream supports writing.
        /// </summary>
        public override bool CanWrite => this.stream.CanWrite;

        /// <summary>
        /// Gets or sets the current position within the current stream.
        /// </summary>
        public override long Position
        {
            // Position, Length, Seek and SetLength pass through unchanged, so their support and
            // any exceptions follow the wrapped stream's CanSeek and CanWrite.
            get { return this.stream.Position; }
            set { this.stream.Position = value; }
        }

        /// <summary>
        /// Clears all buffers for this stream and causes any buffered data to be written to the underlying device.
        /// </summary>
        public override void Flush()
        {
            this.stream.Flush();
        }

        /// <summary>
        /// Sets the length of the current stream.
        /// </summary>
        /// <param name="value">The desired length of the current stream in bytes.</param>
        public override void SetLength(long value)
        {
            this.stream.SetLength(value);
        }

        /// <summary>
        /// Sets the current position of the current stream to the given value.
        /// </summary>
        /// <param name="offset">The point relative to origin from which to begin seeking.</param>
        /// <param name="origin">Specifies the beginning, the end, or the current position as a reference point for  origin, using a value of type System.IO.SeekOrigin.</param>
        /// <returns>The new position in the current stream.</returns>
        public override long Seek(long offset, System.IO.SeekOrigin origin)
        {
            return this.stream.Seek(offset, origin);
        }

        /// <summary>
        /// Reads a sequence of bytes from the current stream and advances the position within the stream by the number of bytes read.
        /// </summary>
        /// <param name="buffer">An array of bytes. When this method returns, the buffer contains the specified byte array with the values between offset and (offset + count - 1) replaced by the bytes read from the current source.</param>
        /// <param name="offset">The zero-based byte offset in buffer at which to begin storing the data read from the current stream.</param>
        /// <param name="count">The maximum number of bytes to be read from the current stream.</param>
        /// <returns>The total number of bytes read into the buffer. This can be less than the number of bytes requested if that number of bytes are not currently available, or zero if the end of the stream is reached.</returns>
        public override int Read(byte[] buffer, int offset, int count)
        {
            // Returns whatever the wrapped stream returns, including fewer bytes than asked or
            // zero at end of stream; no extra buffering or counting is done here.
            return this.stream.Read(buffer, offset, count);
        }

        /// <summary>
        /// Writes a sequence of bytes to the current stream and advances the current position within this stream by the number of bytes written.
        /// </summary>
        /// <param name="buffer">An array of bytes. This method copies count bytes from buffer to the current stream.</param>
        /// <param name="offset">The zero-based byte offset in buffer at which to begin copying bytes to the current stream.</param>
        /// <param name="count">The number of bytes to be written to the current stream.</param>
        public override void Write(byte[] buffer, int offset, int count)
        {
            this.stream.Write(buffer, offset, count);
        }

        /// <summary>
        /// Closes the current stream and releases any resources (such as sockets and file handles) associated with the current stream.
        /// </summary>
        public override void Close()
        {
            // The wrapped stream is closed before the base Close so that the wrapped handle is
            // released even though this class holds no buffer of its own.
            this.stream.Close();
            base.Close();
        }
    }
}
