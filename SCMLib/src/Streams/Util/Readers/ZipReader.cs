/*
 * Enumerates the items of every entry in a list of zip files, file by file and entry by entry.
 * Each enumerator tracks a file index, an entry index and the current archive's entry count, and
 * reads one ZipEntryReader conveyer per entry until it is exhausted.
 */
using System.Collections;
using System.Collections.Generic;
using Ellavan.Common.Compression;

namespace SCMLib.Streams.Util.Readers {
    public class ZipReader<T> : IReader<T> {
        readonly List<string> files = new List<string>();
        readonly IBinarySerializer2<T> serializer;

        public ZipReader(ICollection<string> fileList, IBinarySerializer2<T> serializer) {
            files.AddRange(fileList);
            this.serializer = serializer;
        }

        public IEnumerator<T> GetEnumerator() {
            return new MultiFileConveyer<T>(files, serializer);
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return (GetEnumerator());
        }

        private sealed class MultiFileConveyer<X> : IEnumerator<X> {
            readonly IBinarySerializer2<X> serializer;
            readonly List<string> files = new List<string>();
            IDisposableInputConveyer<X> input;
            string currentFile;
            X current;
            /// <summary>
            /// Both indexes start at -1, before the first file and entry; InitArchive and
            /// InitializeEntry advance them.
            /// </summary>
            int fileIndex = -1;
            long entryCount;
            int entryIndex = -1;
            bool isInitialized;

            public MultiFileConveyer(ICollection<string> list, IBinarySerializer2<X> serializer) {
                this.serializer = serializer;
                files.AddRange(list);
            }

            public X Current { get { return (current); } }

            object IEnumerator.Current { get { return (current); } }

            /// <summary>
            /// On the first MoveNext, opens the first archive and its first entry.
            /// </summary>
            public void Initialize() {
                if (!isInitialized) {
                    if (InitArchive()) {
                        InitializeEntry();
                    }
                    isInitialized = true;
                }
            }

            /// <summary>
            /// After Clean, the next MoveNext starts again from the first file.
            /// </summary>
            public void Clean() {
                Dispose_();
                fileIndex = -1;
                isInitialized = false;
            }

            /// <summary>
            /// Tries the current entry, then the next entry, then the next archive. After
            /// InitArchive succeeds no entry is open yet, so on the next pass ReadEntry returns
            /// false and InitializeEntry opens entry 0.
            /// </summary>
            public bool MoveNext() {
                Initialize();
                while (true) {
                    if (ReadEntry()) {
                        return (true);
                    }
                    if (InitializeEntry()) {
                        continue;
                    }
                    if (InitArchive()) {
                        continue;
                    }
                    break;
                }
                return (false);
            }

            public void Reset() { }

            public void Dispose() {
                Dispose(true);
            }

            protected void Dispose(bool cleanup) {
                Clean();
            }

            /// <summary>
            /// Resets the entry state and moves to the next file; returns false past the last file
            /// or on a null file name, which ends the enumeration.
            /// </summary>
            private bool InitArchive() {
                Dispose_();
                if (fileIndex >= files.Count - 1) {
                    return false;
                }
                fileIndex++;
                currentFile = files[fileIndex];
                if (currentFile == null) {
                    return false;
                }

                // The archive is opened only to read its entry count and is closed at once.
                using (var zipFile = new ZipArchiveFile2(currentFile)) {
                    entryCount = zipFile.EntriesCount;
                }
                isInitialized = true;
                return true;
            }

            private bool InitializeEntry() {
                // For an archive with no entries, entryIndex -1 equals entryCount - 1, so this
                // returns false at once and the caller moves to the next file.
                if (entryIndex == entryCount - 1) {
                    Dispose_();
                    return false;
                }
                entryIndex++;
                var r = new ZipEntryReader<X>(currentFile, entryIndex, serializer);
                input = r.CreateInput();
                return true;
            }

            /// <summary>
            /// A null item from the entry's conveyer means the entry is exhausted.
            /// </summary>
            private bool ReadEntry() {
                if (input == null) {
                    return false;
                }
                current = input.Read();
                return !Equals(current, null);
            }

            private void Dispose_() {
                currentFile = null;
                entryCount = 0;
                entryIndex = -1;
                input?.Dispose();
                input = null;
                isInitialized = false;
            }
        }

    }
}
