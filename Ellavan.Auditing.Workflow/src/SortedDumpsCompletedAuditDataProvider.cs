/*
 * Merges dump files described by DumpInfo records into one sequence ordered by a key. Each reader
 * is created from a dump's path plus an optional SerializationBinder. A first pass records every
 * item's key and starting position, the positions from all files are sorted together, and a second
 * pass seeks back to re-read items in that order. Each re-read item can be reported, with the
 * DumpInfo it came from, to an optional updater before it is yielded. Readers are disposed after
 * the last item, or in the finally block on early exit. The optional post action runs only after a
 * full enumeration.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.Serialization;
using Ellavan.Common.Services.IO;

namespace Ellavan.Auditing.Workflow
{
    public class SortedDumpsCompletedAuditDataProvider<T, TKey> : IAuditDataProvider<T>
    {
        /// <summary>
        /// Receives a dump path and the binder, which is null when none was passed to the
        /// constructor.
        /// </summary>
        private readonly Func<string, SerializationBinder, IPositionalCollectionReader<T>> positionalCollectionReaderCrateFunc;
        private readonly List<DumpInfo> dumps = new List<DumpInfo>();
        private readonly Func<T, TKey> keySelector;
        private readonly IComparer<PositionReaderState<T, TKey>> comparer;
        private readonly Action<IEnumerable<DumpInfo>> dumpsPostAction;
        private readonly IAuditDataDumpInfoUpdater<T> auditDataDumpInfoUpdater;
        private readonly SerializationBinder binder;

        public SortedDumpsCompletedAuditDataProvider(IEnumerable<DumpInfo> dumps, Func<string, SerializationBinder, IPositionalCollectionReader<T>> positionalCollectionReaderCrateFunc, Func<T, TKey> keySelector, IComparer<TKey> comparer, IAuditDataDumpInfoUpdater<T> auditDataDumpInfoUpdater = null, Action<IEnumerable<DumpInfo>> dumpsPostAction = null, SerializationBinder binder = null)
        {
            this.dumps.AddRange(dumps);
            this.positionalCollectionReaderCrateFunc = positionalCollectionReaderCrateFunc;
            this.keySelector = keySelector;
            this.comparer = new PairComparer<T, TKey>(comparer);
            this.auditDataDumpInfoUpdater = auditDataDumpInfoUpdater;
            this.dumpsPostAction = dumpsPostAction;
            this.binder = binder;
        }

        public IEnumerable<T> CollectAuditData()
        {
            // Maps each reader back to its DumpInfo, used in error messages and handed to the
            // updater.
            var dictionaryReaders = new Dictionary<IPositionalCollectionReader<T>, DumpInfo>();

            try
            {
                foreach (var dump in dumps)
                    dictionaryReaders.Add(positionalCollectionReaderCrateFunc(dump.DumpPath, binder), dump);

                var sortedList = new List<PositionReaderState<T, TKey>>();

                foreach (var reader in dictionaryReaders.Keys)
                {
                    var readEnumerator = reader.ReadToEnd().GetEnumerator();

                    // A read error stops this dump only; items read from it before the error stay
                    // in the merge.
                    while (true)
                        try
                        {
                            // Captured before MoveNext, so it is the offset where this item
                            // starts, which the second pass seeks back to.
                            var readingPosition = reader.Position;
                            if (!readEnumerator.MoveNext())
                                break;
                            var value = readEnumerator.Current;

                            var item = new PositionReaderState<T, TKey> { Position = readingPosition, PositionalCollectionReader = reader };
                            item.SetValue(keySelector(value));
                            sortedList.Add(item);
                        }
                        catch (Exception e)
                        {
                            Trace.TraceError($"Collect data from '{dictionaryReaders[reader]}' AMF file has been aborted: {e}");
                            break;
                        }
                }

                sortedList.Sort(comparer);

                foreach (var c in sortedList)
                {
                    c.PositionalCollectionReader.Position = c.Position;
                    var value = c.PositionalCollectionReader.ReadItem();
                    // The updater sees each item after it is re-read and before the caller gets
                    // it, together with the DumpInfo of the file that held it.
                    if (auditDataDumpInfoUpdater != null)
                    {
                        var dumpInfo = dictionaryReaders[c.PositionalCollectionReader];
                        auditDataDumpInfoUpdater.Update(dumpInfo, value);
                    }

                    yield return value;
                }

                foreach (var reader in dictionaryReaders.Keys)
                    reader.Dispose();
                // Nulling the dictionary keeps the finally block from disposing the readers a
                // second time.
                dictionaryReaders = null;

                dumpsPostAction?.Invoke(this.dumps);
            }
            finally
            {
                if (dictionaryReaders != null)
                    foreach (var reader in dictionaryReaders.Keys)
                        reader.Dispose();
            }
        }
    }
}
