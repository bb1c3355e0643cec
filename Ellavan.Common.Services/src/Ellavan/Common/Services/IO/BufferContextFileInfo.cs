/*
 * Keeps a reader's position in a small text file holding one line "position:flag", where flag 1
 * marks a closed context. The file is opened, and it and its directory are created if needed, when
 * the object is built. That stream is held until Dispose or Release and shared for reading only.
 * The Bookmark getter loads the file once; the setter writes it at once.
 */
using System;
using System.IO;

namespace Ellavan.Common.Services.IO
{
    /// <summary>
    /// Represents Buffer collection reader context.
    /// </summary>
    public class BufferContextFileInfo : IBufferContextInfo, IDisposable
    {
        public const string Extension = "ctx";
        private bool _isLoaded;
        private long _position;
        private string _name;
        private string _filename;
        private FileStream _stream;
        private BufferContextState _state;

        public BufferContextFileInfo(string filePath, string contextName)
        {
            SetName(contextName);
            SetFileName(filePath);
            SetStream(Open(GetFileName()));
            SetState(BufferContextState.Open);
        }

        /// <summary>
        /// Name of reader
        /// </summary>
        public string Name => _name;

        private void SetName(string value)
        {
            _name = value;
        }

        private string GetFileName()
        {
            return _filename;
        }

        private void SetFileName(string value)
        {
            _filename = value;
        }

        private FileStream GetStream()
        {
            return _stream;
        }

        private void SetStream(FileStream value)
        {
            _stream = value;
        }

        private static FileStream Open(string fileName)
        {
            string dirName = Path.GetDirectoryName(fileName);
            if (!Directory.Exists(dirName))
                Directory.CreateDirectory(dirName);
            // OpenOrCreate keeps an existing file's content for Load to read back. For a bare file
            // name GetDirectoryName gives an empty string, which CreateDirectory rejects.
            return new FileStream(fileName, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);
        }

        /// <summary>
        /// Gets/Sets position of reader by Bookmark.
        /// </summary>
        public Bookmark Bookmark
        {
            get
            {
                if (!_isLoaded)
                {
                    Load();
                    _isLoaded = true;
                }

                return new Bookmark(_position);
            }
            // The file is written before the cached position changes, and _isLoaded is left alone.
            // So a first get after a set still runs Load, which reads from the stream's current
            // position.
            set
            {
                Save(value);
                _position = value.Position;
            }
        }

        private void Load()
        {
            //check that file exists
            if (File.Exists(GetFileName()))
            {
                string s = String.Empty;
                // StreamReader disposes the stream it is given, so the held stream is passed
                // inside the wrapper, since it must stay open for later saves.
                using (var reader = new StreamReader(new NonDisposableStreamWrapper(GetStream())))
                    s = reader.ReadLine();
                if (!String.IsNullOrEmpty(s))
                {
                    // "120:1" gives position 120 and state Closed, and "120:0" gives 120 and Open.
                    // "120" gives 120 and leaves the state alone. A non-numeric position parses as
                    // 0.
                    string[] items = s.Split(':');
                    Int64.TryParse(items[0], out _position);
                    if (items.Length == 2)
                    {
                        int state;
                        if (int.TryParse(items[1], out state))
                        {
                            SetState(state == 1 ? BufferContextState.Closed : BufferContextState.Open);
                        }
                    }
                }
            }
        }

        private void Save(Bookmark value, bool closeOption = false)
        {
            // Truncating also pulls the stream position back to 0, so the new line starts the file
            // with no old text after it.
            GetStream().SetLength(0);
            using (var writer = new StreamWriter(new NonDisposableStreamWrapper(GetStream())))
            {
                writer.AutoFlush = true;
                writer.WriteLine("{0}:{1}", value.Position, closeOption ? 1 : 0);
            }
        }

        /// <summary>
        /// Releases reader's resources
        /// </summary>
        public void Release()
        {
            // The stream is disposed first because it holds the file open without delete sharing.
            Dispose();
            //delete context file
            FileHelper.DeleteFileSafe(GetFileName());
            SetState(BufferContextState.Released);
        }

        /// <summary>
        /// Closes context.
        /// </summary>
        public void Close()
        {
            // Reading Bookmark may load the saved position first; the stream stays open after the
            // closed flag is written.
            Save(Bookmark, true);
            SetState(BufferContextState.Closed);
        }

        public void Dispose()
        {
            if (GetStream() != null)
                GetStream().Dispose();
        }

        /// <summary>
        /// Gets state of context
        /// </summary>
        public BufferContextState State => _state;

        private void SetState(BufferContextState value)
        {
            _state = value;
        }
    }
}
