/*
 * Merges several dump files into one sequence ordered by a key. Each file gets its own positional
 * reader. A first pass records only each item's key and the position where it starts. The
 * positions from all files are sorted together, and a second pass seeks back to re-read items in
 * that order. Nothing runs until the result is enumerated; finishing the enumeration disposes the
 * readers and passes the dump paths to the post action.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Ellavan.Common.Services.IO;

namespace Ellavan.Auditing.Workflow
{
    public class SortedDumpAuditDataProvider<T, TKey> : IAuditDataProvider<T>
    {
        private readonly Func<string, IPositionalCollectionReader<T>> positionalCollectionReaderCrateFunc;
        private readonly List<string> dumps = new List<string>();
        private readonly Func<T, TKey> keySelector;
        private readonly IComparer<PositionReaderState<T, TKey>> comparer;
        private readonly Action<IEnumerable<string>> dumpsPostAction;

        public SortedDumpAuditDataProvider(IEnumerable<string> dumps, Func<string, IPositionalCollectionReader<T>> positionalCollectionReaderCrateFunc, Func<T, TKey> keySelector, IComparer<TKey> comparer, Action<IEnumerable<string>> dumpsPostAction)
        {
            this.dumps.AddRange(dumps);
            this.positionalCollectionReaderCrateFunc = positionalCollectionReaderCrateFunc;
            this.keySelector = keySelector;
            this.comparer = new PairComparer<T, TKey>(comparer);
            this.dumpsPostAction = dumpsPostAction;
        }

        public IEnumerable<T> CollectAuditData()
        {
            var dictionaryReaders = new Dictionary<IPositionalCollectionReader<T>, string>();

            try
            {
                foreach (var amf in dumps)
                    dictionaryReaders.Add(positionalCollectionReaderCrateFunc(amf), amf);

                var sortedList = new List<PositionReaderState<T, TKey>>();

                foreach (var reader in dictionaryReaders.Keys)
                {
                    var readEnumerator = reader.ReadToEnd().GetEnumerator();

                    // A read failure ends only the current file: items already recorded from it
                    // stay in the merge, and the error is traced.
                    while (true)
                        try
                        {
                            // Taken before MoveNext, so it marks the start of the item about to be
                            // read, which is where the second pass must seek to read the same item
                            // again.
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

                // List.Sort is unstable, so items the comparer ranks equal may come out in any
                // order.
                sortedList.Sort(comparer);

                foreach (var c in sortedList)
                {
                    // One reader serves many entries, so each read seeks first rather than relying
                    // on where the previous read stopped.
                    c.PositionalCollectionReader.Position = c.Position;
                    var value = c.PositionalCollectionReader.ReadItem();

                    yield return value;
                }

                foreach (var reader in dictionaryReaders.Keys)
                    reader.Dispose();
                // Nulling the dictionary tells the finally block the readers are already disposed;
                // if the caller stops enumerating early, the finally block disposes them and the
                // post action never runs.
                dictionaryReaders = null;

                dumpsPostAction(this.dumps);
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
