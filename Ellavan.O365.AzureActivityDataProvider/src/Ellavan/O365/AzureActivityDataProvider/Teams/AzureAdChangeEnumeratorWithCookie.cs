/*
 * Reads Azure AD changes of type T from timestamp-named .xml files in one directory, oldest first,
 * and tracks a cookie for resuming. On the first MoveNext, InitEnumerators lists the files whose
 * names parse as timestamps no earlier than Cookie.From. When Cookie.Id is set, it reads forward
 * to the change with that ChangeId so output starts after it; if that change is absent, every
 * listed file is read from the start. MoveNext reads items file by file, and SetCookie stores the
 * current change's Id and its file's timestamp.
 */
using Ellavan.Auditing.Services;
using Ellavan.Common.Services.IO;
using Ellavan.O365.AzureAdAuditDataModel;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Ellavan.O365.AzureActivityDataProvider.Teams {
    public class AzureAdChangeEnumeratorWithCookie<T> : IEnumerator<T> where T : IAzureAdChange {
        readonly string _directory;
        TeamsCookie _cookie = new TeamsCookie();
        IEnumerator<string> _fileNameEnumerator;
        IPositionalCollectionReader<T> _changeReader;
        bool _isInitialized;

        public TeamsCookie Cookie { get => _cookie; set => _cookie = value; }

        /// <summary>
        /// The cookie's fields are copied into this class's own object, so the caller's instance
        /// does not change as items are read; progress is read from the Cookie property.
        /// </summary>
        public AzureAdChangeEnumeratorWithCookie(string directory, TeamsCookie cookie = default(TeamsCookie)) {
            _directory = directory;
            if (cookie != null) {
                Cookie.From = cookie.From;
                Cookie.Id = cookie.Id;
            }
        }

        void InitEnumerators() {
            var files =
                new List<KeyValuePair<DateTime, string>>();

            // A missing directory gives an empty list, so MoveNext returns false at once.
            if (Directory.Exists(_directory)) {
                foreach (var path in Directory.GetFiles(_directory, "*.xml")) {
                    DateTime timestamp;
                    if (!DumpTimeFileManager.TryConvertTimestampToDateTime(Path.GetFileNameWithoutExtension(path), out timestamp))
                        continue;
                    if (timestamp < Cookie.From)
                        continue;
                    files.Add(new KeyValuePair<DateTime, string>(timestamp, path));
                }
            }

            // Sorting by the parsed timestamp rather than by name fixes the read order that the
            // From filter and the Id scan rely on.
            files.Sort((x, y) => x.Key.CompareTo(y.Key));
            _fileNameEnumerator = files.Select(_ => _.Value).GetEnumerator();

            // With an empty Id no scan is done, and reading starts at the first listed file.
            if (Cookie.Id != Guid.Empty) {
                while (_fileNameEnumerator.MoveNext()) {
                    _changeReader = SerializableCollectionStorageReaderFactory<T>.CreateBinaryReader(_fileNameEnumerator.Current);

                    var event_ = _changeReader.ReadItem();
                    while (event_ != null) {
                        // if inside of cookie file event with cookie id present return
                        if (event_.ChangeId == Cookie.Id) {
                            _isInitialized = true;
                            return;
                        }

                        // else get next event
                        event_ = _changeReader.ReadItem();
                    }

                    _changeReader.Dispose();
                }

                // if event with cookie id is not found. Get all
                _changeReader = null;
                _fileNameEnumerator = files.Select(_ => _.Value).GetEnumerator();
            }
            _isInitialized = true;
        }

        public void Dispose() {
            _changeReader?.Dispose();
            _fileNameEnumerator?.Dispose();

            _changeReader = null;
            _fileNameEnumerator = null;
            _isInitialized = false;
        }

        public bool MoveNext() {
            if (!_isInitialized)
                InitEnumerators();

            if (_changeReader == null) {
                if (!_fileNameEnumerator.MoveNext())
                    return false;

                _changeReader = SerializableCollectionStorageReaderFactory<T>.CreateBinaryReader(_fileNameEnumerator.Current);
            }

            Current = _changeReader.ReadItem();
            // When a file is exhausted, the next file is checked before the old reader is
            // disposed, so after the last file that reader stays open until Dispose.
            while (Current == null) {
                if (!_fileNameEnumerator.MoveNext())
                    return false;

                _changeReader.Dispose();
                _changeReader = SerializableCollectionStorageReaderFactory<T>.CreateBinaryReader(_fileNameEnumerator.Current);
                Current = _changeReader.ReadItem();
            }

            SetCookie();

            return true;
        }

        public void Reset() {
            throw new NotImplementedException();
        }

        void SetCookie() {

            var cur = Current;
            var cookie = Cookie;

            cookie.Id = cur.ChangeId;

            DateTime timestamp;
            if (!DumpTimeFileManager.TryConvertTimestampToDateTime(
                    Path.GetFileNameWithoutExtension(_fileNameEnumerator.Current),
                    out timestamp
                ))
                return;
            // From is the file's timestamp, not the change's time, so resuming lists the current
            // file again and finds the position within it by Id.
            Cookie.From = timestamp;
        }

        public T Current { get; private set; }

        object IEnumerator.Current => Current;
    }
}
