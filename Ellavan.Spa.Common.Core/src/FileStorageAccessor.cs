/*
 * Reads and writes one object as a file through the injected serializer and encoding, with each
 * Get and Set run under the lock policy. Set first writes the object to a work file next to the
 * target and only then deletes the old file and renames the work file into place. Get first tidies
 * up after an interrupted Set: a ".TEMP" file with no target is promoted to the target, and a
 * leftover ".NEW.TEMP" file is deleted. It then deserializes the target, or returns default(T)
 * when no target exists.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Text;
using Common.Logging;
using Ellavan.Spa.Common.Data;

namespace Ellavan.Spa.Common.Core
{
    //Thread-safe implementation of IStorageAccessor
    public class FileStorageAccessor<T> : IStorageAccessor<T>
    {
        /// <summary>
        /// Read on every Set, so a change takes effect from the next write.
        /// </summary>
        public bool OverwriteIfExists { get { return _overwriteIfExists; } set { _overwriteIfExists = value; } }

        /// <summary>Guards the file with a lock of its own.</summary>
        public FileStorageAccessor(string fileName, Encoding encoding, IObjectSerializer<T> serializer, bool overwriteIfExists)
            : this(fileName, encoding, serializer, overwriteIfExists, new MonitorResourceLock())
        {
        }

        public FileStorageAccessor(string fileName, Encoding encoding, IObjectSerializer<T> serializer,
            bool overwriteIfExists, ILockPolicy lockPolicy)
        {
            if(serializer == null)
                throw new ArgumentNullException("serializer");
            if (lockPolicy == null)
                throw new ArgumentNullException("lockPolicy");

            _fileName = fileName;
            _encoding = encoding;
            _serializer = serializer;
            _lockPolicy = lockPolicy;

            OverwriteIfExists = overwriteIfExists;
        }

        public T Get()
        {
            using(new AutoLock(_lockPolicy))
            {
                // A ".TEMP" file without its target means a Set deleted the old file but did not
                // reach the rename, and the work file then holds the newest complete data.
                var tempFileName = _fileName + WorkFileTypeExtension();

                if(File.Exists(tempFileName))
                {
                    if(!File.Exists(_fileName))
                        File.Move(tempFileName, _fileName);
                }

                // A ".NEW.TEMP" file belongs to a first write that never finished, so there was no
                // earlier version and it can only be dropped.
                var tempNewFileName = _fileName + NewFileTypeExtension() + WorkFileTypeExtension();
                if (File.Exists(tempNewFileName))
                {
                    File.Delete(tempNewFileName);
                }

                if(File.Exists(_fileName))
                {
                    using(var actualStream = File.OpenRead(_fileName))
                    {
                        var loaded = _serializer.Deserialize(actualStream, _encoding);
                        return loaded;
                    }
                }
                // A missing file counts as no stored object rather than as an error.
                return default(T);
            }
        }

        public void Set(T obj)
        {
            using(new AutoLock(_lockPolicy))
            {
                try
                {
                    var folder = Path.GetDirectoryName(_fileName);
                    // The target folder is created on demand, so a first Set works in a fresh
                    // location.
                    if(folder != null && !Directory.Exists(folder))
                        Directory.CreateDirectory(folder);

                    // создаем новый файл TEXT.NEW и записываем туда сериализованный объект
                    var tempFilePrefix = File.Exists(_fileName) ? WorkFileTypeExtension() : NewFileTypeExtension() + WorkFileTypeExtension();
                    // For "data.xml", an existing target gives the work file "data.xml.TEMP", and
                    // a first write gives "data.xml.NEW.TEMP".
                    var tempFileName = _fileName + tempFilePrefix;
                    // Create overwrites a leftover work file, while CreateNew throws IOException
                    // if one exists; WriteThrough asks the OS to write past its cache.
                    using(var tempStream = new FileStream(tempFileName, _overwriteIfExists ? FileMode.Create : FileMode.CreateNew, FileAccess.Write, FileShare.None, 1024, FileOptions.WriteThrough))
                    {
                        _serializer.Serialize(tempStream, _encoding, obj);
                    }

                    // File.Move does not replace an existing file, so the old target must be gone
                    // before the rename.
                    if(File.Exists(_fileName))
                        File.Delete(_fileName);

                    // переименование файла
                    File.Move(tempFileName, _fileName);
                }
                catch (Exception ex)
                {
                    Log.ErrorFormat(CultureInfo.InvariantCulture, "Failed to serialize DataSet to file '{0}'", ex, _fileName);
                    // Failures are logged with the file name and then rethrown unchanged.
                    throw;
                }
            }
        }

        public void Delete()
        {
            if(File.Exists(_fileName))
                File.Delete(_fileName);
        }

        private static readonly ILog Log = LogManager.GetCurrentClassLogger();
        private bool _overwriteIfExists;
        private readonly string _fileName;
        private readonly Encoding _encoding;
        private readonly IObjectSerializer<T> _serializer;
        private readonly ILockPolicy _lockPolicy;

        // file types
        private const string WORK_FILE = ".TEMP";
        /// <summary>
        /// Joined to the file name in the order NEW then TEMP, giving ".NEW.TEMP" for first writes.
        /// </summary>
        private const string NEW_FILE = ".NEW";

        private static string WorkFileTypeExtension()
        {
            return WORK_FILE;
        }

        private static string NewFileTypeExtension()
        {
            return NEW_FILE;
        }
    }
}
