/*
 * Provides conveyers that read the items of one zip entry, chosen by its position. Each conveyer
 * opens the archive on its first Read, skips forward to the entry, and hands the positioned stream
 * to the serializer, whose conveyer then supplies the items.
 */
using System;
using Ellavan.Common.Compression;

namespace SCMLib.Streams.Util.Readers {
    public class ZipEntryReader<T> : IInputProvider<T> {
        readonly string fileName;
        readonly int entryIndex;
        readonly IBinarySerializer2<T> serializer;

        public ZipEntryReader(string fileName, int entryIndex, IBinarySerializer2<T> serializer) {
            this.fileName = fileName;
            this.entryIndex = entryIndex;
            this.serializer = serializer;
        }

        /// <summary>
        /// Each call yields an independent conveyer with its own archive handles.
        /// </summary>
        public IDisposableInputConveyer<T> CreateInput() {
            return new ZipEntryConveyer(fileName, entryIndex, serializer);
        }

        private sealed class ZipEntryConveyer : DisposableInputConveyer<T> {
            readonly IBinarySerializer2<T> serializer;
            readonly string fileName;
            readonly int entryIndex;
            IDisposableInputConveyer<T> input;
            ZipArchiveFile2 zipArchive;
            bool initialized;

            public ZipEntryConveyer(string fileName, int entryIndex, IBinarySerializer2<T> serializer) {
                this.fileName = fileName;
                this.entryIndex = entryIndex;
                this.serializer = serializer;
            }

            /// <summary>
            /// Runs once; after the flag is set, later Read calls go straight to the serializer's
            /// conveyer.
            /// </summary>
            public void Initialize() {
                if (initialized) {
                    return;
                }
                zipArchive = new ZipArchiveFile2(fileName);
                var zipInput = new ZipArchiveStream(fileName, CompressionMode.Decompress, true);
                // bring to entry position
                for (var j = 0; j <= entryIndex; j++) {
                    var entry = zipInput.GetNextEntry();
                    // GetNextEntry runs entryIndex + 1 times: for entryIndex 2 it runs for j = 0,
                    // 1, 2 and leaves the stream on the third entry. Too few entries, or a
                    // directory in the target slot, raises ArgumentException.
                    if (entry == null || (j == entryIndex && entry.IsDirectory)) {
                        throw new ArgumentException();
                    }
                }
                input = serializer.GetInputConveyer(zipInput);
                initialized = true;
            }

            public override T Read() {
                Initialize();
                return input.Read();
            }

            /// <summary>
            /// Releases the serializer's conveyer and the archive file; both are null if Read was
            /// never called.
            /// </summary>
            protected override void Dispose(bool cleanup) {
                if (cleanup) {
                    if (input != null) {
                        input.Dispose();
                    }
                    zipArchive?.Dispose();
                }
            }
        }
    }
}
