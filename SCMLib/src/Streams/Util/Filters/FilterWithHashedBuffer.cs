/*
 * Filters items by staging them in a bounded HashedBuffer held by a FilterCore, whose Put decides
 * what enters the buffer. On output, each written item first pushes the buffer's First key out
 * when the buffer is full, then goes to Put; Flush drains what is left to the wrapped output. On
 * input, each Read tops the buffer up from the source until it is full or the source yields null,
 * then hands out and removes the First key. Both sides call CreateFilterCore once per wrapped
 * stream.
 */
namespace SCMLib.Streams.Util.Filters
{
    using System;
    using System.Collections.Generic;

    public abstract class FilterWithHashedBuffer<TKey, TValue> : Filter<TKey>
    {
        private int bufferSize;

        private IEqualityComparer<TKey> comparer;

        protected FilterWithHashedBuffer(int bufferSize, IEqualityComparer<TKey> comparer)
            : this(bufferSize)
        {
            this.comparer = comparer;
        }

        protected FilterWithHashedBuffer(int bufferSize)
        {
            this.bufferSize = bufferSize;
        }

        protected int BufferSize
        {
            get { return this.bufferSize; }
            set { this.bufferSize = value; }
        }

        protected IEqualityComparer<TKey> Comparer
        {
            get { return this.comparer; }
            set { this.comparer = value; }
        }

        /// <summary>
        /// Holds a stream's buffer; MaxSize equals the capacity given to the HashedBuffer, and the
        /// wrapping conveyers compare Buffer.Size against it to decide when to evict or stop
        /// loading. A null comparer selects the HashedBuffer constructor without one.
        /// </summary>
        protected abstract class FilterCore
        {
            private readonly HashedBuffer<TKey, TValue> buffer;

            private readonly int maxSize;

            protected FilterCore(int bufferSize, IEqualityComparer<TKey> comparer)
            {
                this.maxSize = bufferSize;
                if (comparer != null)
                {
                    this.buffer = new HashedBuffer<TKey, TValue>(bufferSize, comparer);
                }
                else
                {
                    this.buffer = new HashedBuffer<TKey, TValue>(bufferSize);
                }
            }

            public HashedBuffer<TKey, TValue> Buffer
            {
                get { return this.buffer; }
            }

            public int MaxSize
            {
                get { return this.maxSize; }
            }

            /// <summary>
            /// Subclasses decide here how an item enters Buffer; the conveyers only read and remove
            /// keys and do not add them themselves.
            /// </summary>
            public abstract void Put(TKey t);
        }

        protected override IDisposableInputConveyer<TKey> GetFilteredInput(IDisposableInputConveyer<TKey> input)
        {
            var core = this.CreateFilterCore();

            return new DataDisposableInput(core, input);
        }

        protected override IOutputConveyer<TKey> GetFilteredOutput(IOutputConveyer<TKey> output)
        {
            var core = this.CreateFilterCore();

            return new OutputConveyer(core, output);
        }

        protected abstract FilterCore CreateFilterCore();

        private sealed class OutputConveyer : IOutputConveyer<TKey>
        {
            private readonly FilterCore core;

            private readonly IOutputConveyer<TKey> output;

            public OutputConveyer(FilterCore core, IOutputConveyer<TKey> output)
            {
                this.core = core;
                this.output = output;
            }

            public void Write(TKey item)
            {
                // Eviction runs before Put so Put finds room; with MaxSize 2 and two keys held,
                // writing a third emits the First key to the output and leaves one free slot.
                if (this.core.Buffer.Size == this.core.MaxSize)
                {
                    var key = this.core.Buffer.First;
                    this.core.Buffer.Remove(key);
                    this.output.Write(key);
                }

                this.core.Put(item);
            }

            public void Flush()
            {
                // Drains every key still held so nothing staged is lost, then flushes the wrapped
                // output.
                while (this.core.Buffer.Size != 0)
                {
                    var o = this.core.Buffer.First;
                    this.core.Buffer.Remove(o);
                    this.output.Write(o);
                }

                this.output.Flush();
            }
        }

        private sealed class DataDisposableInput : DisposableInputConveyer<TKey>
        {
            private readonly FilterCore core;

            private readonly IDisposableInputConveyer<TKey> input;

            public DataDisposableInput(FilterCore core, IDisposableInputConveyer<TKey> input)
            {
                this.core = core;
                this.input = input;
            }

            public override TKey Read()
            {
                this.LoadBuffer();

                // An empty buffer after loading means the source returned null straight away;
                // default is passed on as the end marker.
                if (this.core.Buffer.Size == 0)
                {
                    return default;
                }

                var first = this.core.Buffer.First;
                this.core.Buffer.Remove(first);
                return first;
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    this.input?.Dispose();

                    // The core is disposed only if a subclass's core implements IDisposable.
                    IDisposable d = core as IDisposable;
                    d?.Dispose();
                }
            }

            private void LoadBuffer()
            {
                // Fills until Size reaches MaxSize or the source returns null; if Put does not
                // grow the buffer for some item, the loop simply reads the next one.
                while (this.core.Buffer.Size != this.core.MaxSize)
                {
                    var tuple = this.input.Read();
                    if (tuple == null)
                    {
                        break;
                    }

                    this.core.Put(tuple);
                }
            }
        }
    }
}
