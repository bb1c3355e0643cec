/*
 * Detects which lines of a text resource file were added or removed relative to a baseline, and
 * keeps that baseline current. GetChanges reads the file from the working folder. It reads the
 * baseline from a .bkp copy in the backup folder, or from the copy embedded in the assembly under
 * the configured namespace if that fails. GetLinesFromStream reduces both to sets of trimmed
 * non-blank lines keyed by their CalculateCRC checksum, and set differences give the changes. When
 * anything differs, the working file is copied over the backup, so a later call reports only newer
 * edits. Failures go to OnExceptionEvent subscribers instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Ellavan.Common.Compression.Zlib.Checksum;

namespace Ellavan.Common.UsageStatistics.Aggregators
{
    public class ResourceFilesChangesTracker
    {
        /// <summary>
        /// One non-blank line of a resource file with its 1-based position; blank lines still
        /// advance the position.
        /// </summary>
        private struct IndexedLine
        {          
            public readonly int LineNumber;
            public readonly string Text;
            public IndexedLine(int lineNumber, string lineText)
            {
                this = default(IndexedLine);
                this.LineNumber = lineNumber;
                this.Text = lineText;
            }
        }
        public enum Change
        {
            Added,
            Removed,
            Mofified,
        }
        /// <summary>
        /// One reported difference, with Line holding the trimmed line text; GetChanges produces
        /// only Added and Removed entries.
        /// </summary>
        public struct LineChange
        {
            public readonly Change Change;
            public readonly string Line;
            public LineChange(Change change, string line)
            {
                this = default(LineChange);
                this.Change = change;
                this.Line = line;
            }
        }
        /// <summary>
        /// Appended to the resource name to form the backup file name; GetChanges builds the same
        /// name with the literal directly.
        /// </summary>
        public const string BACKED_RESOURCE_FILE_EXTENTION = ".bkp";
        private readonly string resourcesNamespace;
        private readonly string workingFolder;
        private readonly string backupFolder;
        private Assembly resourcesHolderAssembly;
        public delegate void OnException(Exception exception);
        /// <summary>
        /// Subscribers to OnExceptionEvent; GetChanges copies this to a local before each null
        /// check and call, so a concurrent unsubscribe cannot null it in between.
        /// </summary>
        private OnException onException;
        public event OnException OnExceptionEvent
        {
            // Lock-free add: combines with the current list and swaps it in only if no other
            // thread changed the field meanwhile, retrying otherwise; remove below works the same
            // way.
            add
            {
                OnException onException = this.onException;
                OnException val;
                do
                {
                    val = onException;
                    OnException value2 =
                        (OnException)Delegate.Combine((Delegate)val, (Delegate)value);
                    onException = Interlocked.CompareExchange<OnException>(ref this.onException,
                        value2, val);
                } while ((object)onException != (object)val);
            }
            remove
            {
                OnException onException = this.onException;
                OnException val;
                do
                {
                    val = onException;
                    OnException value2 =
                        (OnException)Delegate.Remove((Delegate)val, (Delegate)value);
                    onException = Interlocked.CompareExchange<OnException>(ref this.onException,
                        value2, val);
                } while ((object)onException != (object)val);
            }
        }
        public ResourceFilesChangesTracker(Assembly resourcesHolderAssembly, string resourcesNamespace,
            string workingFolder, string backupFolder)
        {
            this.resourcesHolderAssembly = resourcesHolderAssembly;
            this.resourcesNamespace = resourcesNamespace;
            this.workingFolder = workingFolder;
            this.backupFolder = backupFolder;
        }
        private static Dictionary<uint, IndexedLine> GetLinesFromStream(Stream stream)
        {
            int lineNumberInt = 1;
            Dictionary<uint, IndexedLine> lines = new Dictionary<uint, IndexedLine>();
            StreamReader assemblyReader = new StreamReader(stream, Encoding.UTF8);
            try
            {
                while (!assemblyReader.EndOfStream)
                {
                    string text = assemblyReader.ReadLine()?.Trim();
                    if (!string.IsNullOrEmpty(text))
                    {
                        uint crc = ResourceFilesChangesTracker.CalculateCRC(text, 0u);
                        lines[crc] = new IndexedLine(lineNumberInt, text);
                    }
                    lineNumberInt++;
                }
            }
            finally
            {
                if (assemblyReader != null)
                {
                    ((IDisposable)assemblyReader).Dispose();
                }
            }
            return lines;
        }
        /// <summary>
        /// Encodes the text as UTF-8, seeds the checksum object with prevValue, feeds it the bytes
        /// and truncates the result to 32 bits; GetLinesFromStream always passes 0, so each line is
        /// hashed on its own.
        /// </summary>
        public static uint CalculateCRC(string text, uint prevValue = 0u)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            Crc32 crc32 = new Crc32();
            crc32.Value = (long)((ulong)prevValue);
            crc32.Update(bytes);
            return (uint)crc32.Value;
        }
        /// <summary>
        /// Returns the lines added to and removed from the working copy of recourceName since the
        /// baseline. Example: working lines a, b, c against baseline a, d yield Added b, Added c
        /// and Removed d, and afterwards the backup holds a, b, c. A read failure is reported
        /// through the event and returns whatever changes were gathered before it, possibly none.
        /// </summary>
        public IEnumerable<LineChange> GetChanges(string recourceName)
        {
            Dictionary<uint, IndexedLine> backupedLines = null;
            string backupFilePath = null;
            List<LineChange> changes = new List<LineChange>();
            string path = Path.Combine(this.workingFolder, recourceName);
            // Without a working file there is nothing to compare, so the caller gets an empty list
            // after the event is raised.
            if (!File.Exists(path))
            {
                OnException onException = this.onException;
                if (onException != null)
                {
                    onException(new Exception(string.Concat(new object[]
                    {
                        "Unable to find any resource file for '",
                        path,
                        "'. Do you forget to run RMMCore.exe /install command?"
                    })));
                }
                return changes;
            }
            try
            {
                Dictionary<uint, IndexedLine> dictionary =
                    ResourceFilesChangesTracker.GetLinesFromStream(File.OpenRead(path));
                backupedLines = null;
                backupFilePath = Path.Combine(this.backupFolder, recourceName + ".bkp");
                // A backup that exists but cannot be read is reported and then treated as absent.
                if (File.Exists(backupFilePath))
                {
                    try
                    {
                        backupedLines =
                            ResourceFilesChangesTracker.GetLinesFromStream(File.OpenRead(backupFilePath));
                    }
                    catch (Exception exception)
                    {
                        OnException onException2 = this.onException;
                        if (onException2 != null)
                        {
                            onException2(exception);
                        }
                    }
                }
                // With no usable backup, as on a first run, the resource embedded in the assembly
                // serves as the baseline.
                if (backupedLines == null)
                {
                    backupedLines = ResourceFilesChangesTracker.GetLinesFromStream(
                        this.resourcesHolderAssembly.GetManifestResourceStream(
                        this.resourcesNamespace + "." + recourceName));
                }
                if (backupedLines != null)
                {
                    foreach (KeyValuePair<uint, IndexedLine> keyValuePair in
                           from l in dictionary
                           where !string.IsNullOrEmpty(l.Value.Text) && !backupedLines.ContainsKey(l.Key)
                           select l)
                    {
                        changes.Add(new LineChange(Change.Added, keyValuePair.Value.Text));
                    }
                    foreach (KeyValuePair<uint, IndexedLine> keyValuePair2 in
                           from l in backupedLines
                           where !string.IsNullOrEmpty(l.Value.Text) && !dictionary.ContainsKey(l.Key)
                           select l)
                    {
                        changes.Add(new LineChange(Change.Removed, keyValuePair2.Value.Text));
                    }
                    // Only a detected difference refreshes the backup, making this state the
                    // baseline for the next call; a failed copy is reported without discarding the
                    // computed changes.
                    if (changes.Count > 0)
                    {
                        try
                        {
                            if (!Directory.Exists(Path.GetDirectoryName(backupFilePath)))
                            {
                                Directory.CreateDirectory(Path.GetDirectoryName(backupFilePath));
                            }
                            File.Copy(path, backupFilePath, true);
                        }
                        catch (Exception exception3)
                        {
                            OnException onException3 = this.onException;
                            if (onException3 != null)
                            {
                                onException3(exception3);
                            }
                        }
                    }
                }
            }
            catch (Exception exception4)
            {
                OnException onException5 = this.onException;
                if (onException5 != null)
                {
                    onException5(exception4);
                }
            }
            return changes;
        }
    }
}
