/*
 * Base for stream filters. Output wrapping happens at once through GetFilteredOutput. Input
 * wrapping is deferred behind a provider, so each CreateInput call on that provider opens the
 * underlying input and passes it through GetFilteredInput.
 */
namespace SCMLib.Streams.Util.Filters
{
    public abstract class Filter<T> : IFilter<T>
    {
        public IInputProvider<T> CreateInputProvider(IInputProvider<T> input)
        {
            return new FilteredInputProvider(this, input);
        }

        public IOutputConveyer<T> CreateOutputConveyer(IOutputConveyer<T> output)
        {
            return this.GetFilteredOutput(output);
        }

        protected abstract IDisposableInputConveyer<T> GetFilteredInput(IDisposableInputConveyer<T> input);

        protected abstract IOutputConveyer<T> GetFilteredOutput(IOutputConveyer<T> output);

        private sealed class FilteredInputProvider : IInputProvider<T>
        {
            private readonly IInputProvider<T> input;

            private readonly Filter<T> filter;

            public FilteredInputProvider(Filter<T> filter, IInputProvider<T> input)
            {
                this.input = input;
                this.filter = filter;
            }

            /// <summary>
            /// Each call opens a fresh underlying input and wraps it anew, so subclasses that build
            /// per-call state in GetFilteredInput give each reader its own.
            /// </summary>
            public IDisposableInputConveyer<T> CreateInput()
            {
                return this.filter.GetFilteredInput(this.input.CreateInput());
            }
        }
    }
}
