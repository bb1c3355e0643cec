using Ellavan.Common.Services.IO;
using System;
using System.IO;

namespace Ellavan.Auditing.Services
{
    public abstract class SynchronizedBackupStorage<T> : IObjectStorage<T> where T : new()
    {
        protected readonly string _path;
        protected readonly ISettingsStorage<T> _settingsStorage;

        /// <summary>
        /// The lock key is the file name plus the instance id, so the same file name with a
        /// different instance id is synchronized separately.
        /// </summary>
        protected SynchronizedBackupStorage(string filename, Guid instanceId)
        {
            _path = filename;
            // Order matters: the synchronized layer wraps backup handling, which wraps plain file
            // I/O.
            _settingsStorage = new SynchronizedSettingsFileStorage<T>(
                new SettingsFileBackupStorage<T>(new SettingsFileStorage<T>(SettingsFileStorage<T>.DefaultSerializer, SettingsFileStorage<T>.DefaultFileShareOnRead)),
                Path.GetFileName(filename) + "|" + instanceId.ToString());
        }

        public virtual T Read()
        {
            // When nothing can be loaded, a default object is created; it is written back only
            // when the main file does not exist, so an existing file is never replaced here.
            if (!_settingsStorage.TryLoad(_path, out var queueSettings))
            {
                queueSettings = new T();
                if (!File.Exists(_path))
                    Write(queueSettings);
            }
            return queueSettings;
        }

        public virtual void Write(T item) => _settingsStorage.Save(_path, item);

        public virtual void Dispose()
        {

        }
    }
}
