/*
 * Adapts a provider of T1 items into a provider of T2 by running each read item through a
 * ConvertTo delegate. Every CreateInput call opens a new underlying input and wraps it.
 */
namespace SCMLib.Streams.Util.Filters
{
    using System;

    public class InputConverter<T1, T2> : IInputProvider<T2>
    {
        private readonly IInputProvider<T1> inputProvider;

        private readonly ConvertTo convert;

        public InputConverter(IInputProvider<T1> inputProvider, ConvertTo cto)
        {
            this.inputProvider = inputProvider;
            this.convert = cto;
        }

        public delegate T2 ConvertTo(T1 tit);

        public IDisposableInputConveyer<T2> CreateInput()
        {
            var input = this.inputProvider.CreateInput();
            return new InputConveyer(input, this.convert);
        }

        private sealed class InputConveyer : DisposableInputConveyer<T2>
        {
            private readonly IInputConveyer<T1> input;

            private readonly ConvertTo convert;

            public InputConveyer(IInputConveyer<T1> input, ConvertTo convert)
            {
                this.input = input;
                this.convert = convert;
            }

            public override T2 Read()
            {
                var input = this.input.Read();
                // A null read marks the end of input and is passed on as default rather than
                // converted, so the delegate is not called with null.
                if (input != null)
                {
                    return this.convert(input);
                }

                return default;
            }

            protected override void Dispose(bool disposing)
            {
                // Disposal is forwarded to the underlying input only when it implements
                // IDisposable.
                IDisposable d = this.input as IDisposable;
                d?.Dispose();
            }
        }
    }
}
