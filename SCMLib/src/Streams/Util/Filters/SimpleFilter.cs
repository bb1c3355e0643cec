/*
 * Filters items one at a time with a predicate. CreateFilterCore supplies an IFilterCore for each
 * wrapped stream, and only items for which its Filter returns true pass. The output side forwards
 * accepted writes and drops the rest. The input side keeps reading until an item is accepted or
 * the source returns null.
 */
namespace SCMLib.Streams.Util.Filters
{
    using System;

    public abstract class SimpleFilter<T> : Filter<T>
    {
        protected override IDisposableInputConveyer<T> GetFilteredInput(IDisposableInputConveyer<T> input)
        {
            IFilterCore core = this.CreateFilterCore();
            return new DataDisposableInput(core, input);
        }

        protected override IOutputConveyer<T> GetFilteredOutput(IOutputConveyer<T> output)
        {
            var core = this.CreateFilterCore();
            return new OutputConveyer(core, output);
        }

        protected abstract IFilterCore CreateFilterCore();

        /// <summary>
        /// Filter returns true to keep an item; a core may keep state across calls, since
        /// CreateFilterCore is called once per wrapped stream.
        /// </summary>
        public interface IFilterCore
        {
            bool Filter(T t);
        }

        private sealed class OutputConveyer : IOutputConveyer<T>
        {
            private readonly IOutputConveyer<T> output;

            private readonly IFilterCore core;

            public OutputConveyer(IFilterCore core, IOutputConveyer<T> output)
            {
                this.core = core;
                this.output = output;
            }

            public void Write(T item)
            {
                if (this.core.Filter(item))
                {
                    this.output.Write(item);
                }
            }

            /// <summary>
            /// Dropped items were not buffered, so Flush has nothing of its own to emit.
            /// </summary>
            public void Flush()
            {
                this.output.Flush();
            }
        }

        private sealed class DataDisposableInput : DisposableInputConveyer<T>
        {
            private readonly IDisposableInputConveyer<T> input;

            private readonly IFilterCore core;

            public DataDisposableInput(IFilterCore core, IDisposableInputConveyer<T> input)
            {
                this.core = core;
                this.input = input;
            }

            public override T Read()
            {
                T tuple;
                // Rejected items are skipped in a loop, so one Read may consume several source
                // items; for example, with a core keeping even numbers and a source of 1, 3, 4,
                // Read returns 4.
                do
                {
                    tuple = this.input.Read();
                    if (tuple == null)
                    {
                        return default;
                    }
                }
                while (!this.core.Filter(tuple));

                return tuple;
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    this.input?.Dispose();

                    IDisposable d = this.core as IDisposable;
                    d?.Dispose();
                }
            }
        }
    }
}
