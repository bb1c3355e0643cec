/*
 * Writes audit nodes to a binary file in batches. The constructor writes a fixed header, and
 * AddNode gathers nodes under one package node. Once limitToFlush children build up, FlushPackage
 * serializes the package, writes its size and then its bytes, and empties the package for reuse.
 * Dispose flushes the final partial batch before closing the file. The static Update methods
 * reopen a written file and overwrite 8-byte header slots in place, relying on the layout the
 * constructor writes.
 */
using Ellavan.AuditCore;
using Ellavan.AuditCore.NodeSerialization;
using System;
using System.IO;

namespace Ellavan.Cancellation {
    /// <summary>
    /// Stores serialized <see cref="IACNode"/> objects to the file
    /// </summary>
    internal class OutputFileNodeWriter: IDisposable {

        /// <summary>
        /// Package of serialized audit records
        /// </summary>
        private readonly IACNode serializedObjectsPackage;
        private readonly IACNodeSerializer serializer =
            ACNodeFactory.MakeSerializer(NodeSerializationFormat.PACKED_BINARY);
        private readonly int limitToFlush;
        private readonly BinaryWriter outputFile;
        private int processedNodeCount;

        internal OutputFileNodeWriter(string outputFileName, int limitToFlush) {
            this.limitToFlush = limitToFlush;
            // FileMode.Create truncates any existing file of this name.
            outputFile = new BinaryWriter(File.Open(outputFileName, FileMode.Create));
            serializedObjectsPackage = ACNodeFactory.CreateNode();
            // Header layout is a 4-byte uint at offset 0, then five 8-byte zero placeholders at
            // offsets 4, 12, 20, 28 and 36, for 44 bytes in all. The static Update methods
            // overwrite these placeholders.
            outputFile.Write(4U);
            outputFile.Write(0L);
            outputFile.Write(0L);
            outputFile.Write(0L);
            outputFile.Write(0L);
            outputFile.Write(0L);
        }

        public void Dispose() {
            // The flush must come before Close because it writes to outputFile.
            FlushPackage();
            outputFile?.Close();
            ((IDisposable)serializedObjectsPackage)?.Dispose();
        }

        internal void AddNode(IACNode node) {
            serializedObjectsPackage.AddChild(node);
            processedNodeCount++;
            // The check uses ==, so with a limit of 100 the 100th node triggers a flush and the
            // count drops back to 0. A limit of 0 or less never matches, so every node waits for
            // Dispose.
            if (serializedObjectsPackage.ChildCount == limitToFlush)
                FlushPackage();
        }

        internal static void UpdateLastRecordTime(string outputFileName, long lastRecordTime) {
            // FileMode.Open requires the file to exist and does not truncate it, so only the 8
            // bytes at the seek offset change.
            using (var writer = new BinaryWriter(File.Open(outputFileName, FileMode.Open, FileAccess.Write))) {
                writer.Seek(4, SeekOrigin.Begin);
                writer.Write(lastRecordTime);
            }

        }

        internal static void UpdateLastSessionId(string outputFileName, long lastSessionId) {
        	using (var writer = new BinaryWriter(File.Open(outputFileName, FileMode.Open, FileAccess.Write))) {
                    writer.Seek(12, SeekOrigin.Begin);
                    writer.Write(lastSessionId);
            }
        }
        
        internal static void UpdateLastUnifiedSessionId(string outputFileName, long lastUnifiedSessionId) {
        	using (var writer = new BinaryWriter(File.Open(outputFileName, FileMode.Open, FileAccess.Write))) {
                    writer.Seek(20, SeekOrigin.Begin);
                    writer.Write(lastUnifiedSessionId);
            }
        }

        internal static void UpdateLastUnifiedCleanupEvent(string outputFileName, long lastCleanupEvent) {
        	using (var writer = new BinaryWriter(File.Open(outputFileName, FileMode.Open, FileAccess.Write))) {
                    writer.Seek(28, SeekOrigin.Begin);
                    writer.Write(lastCleanupEvent);
            }
        }

        internal static void UpdateLastOldCleanupEvent(string outputFileName, long lastCleanupEvent) {
        	using (var writer = new BinaryWriter(File.Open(outputFileName, FileMode.Open, FileAccess.Write))) {
                    writer.Seek(36, SeekOrigin.Begin);
                    writer.Write(lastCleanupEvent);
            }
        }

        private void FlushPackage() {
            if (serializedObjectsPackage.ChildCount > 0) {
                var packageNameString = serializer.Serialize(serializedObjectsPackage, default(NodeSerializationOpts), true);
                // The size is written before the serialized bytes, so a reader can find where each
                // package ends.
                outputFile.Write(packageNameString.Size);
                outputFile.Write(packageNameString.GetData());
                // Removing from the last index down keeps the indices of the children still to
                // remove valid.
                for (var index = serializedObjectsPackage.ChildCount; index > 0; index--)
                    serializedObjectsPackage.RemoveChildByIndex(index - 1);
            }
        }

        /// <summary>
        /// This is the running total of nodes added, which flushing does not reset.
        /// </summary>
        internal int GetProcessedNodeCount() {
            return processedNodeCount;
        }
    }
}
