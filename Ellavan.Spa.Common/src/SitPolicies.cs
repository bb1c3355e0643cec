using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Ellavan.Common.Sit.Consumer;
using Ellavan.Common.Sit.CreationPolicy;
using Ellavan.Common.Sit.Impersonation;

// Ellavan.Spa.Common creation policies, decorators and streams that 143 (Ellavan.Spa.Common.Sit:
// the snapshot reader/writer helpers and the risk assessment factory) uses and that stand nowhere in
// the tree; written from their callers, with only the members they call.
namespace Ellavan.Spa.Common
{
    /// <summary>A context creation policy made from a function.</summary>
    public class ContextCreationPolicyAdapter<T, TContext> : IContextCreationPolicy<T, TContext>
    {
        private Func<TContext, T> create;

        /// <param name="create">
        /// May be null when the factory method is set afterwards through FactoryMethod (147's and
        /// 126's snapshot Factory build the adapter first, as their factory method needs objects
        /// made from it).
        /// </param>
        public ContextCreationPolicyAdapter(Func<TContext, T> create)
        {
            this.create = create;
        }

        public Func<TContext, T> FactoryMethod
        {
            get => create;
            set => create = value;
        }

        public T Create(TContext context)
        {
            if (create == null)
                throw new InvalidOperationException("The factory method is not set.");
            return create(context);
        }
    }

    public static class ContextCreationPolicyFactory
    {
        public static IContextCreationPolicy<T, TContext> Create<T, TContext>(Func<TContext, T> create)
        {
            return new ContextCreationPolicyAdapter<T, TContext>(create);
        }
    }

    /// <summary>An enumerable whose every enumeration gets a new enumerator from the function.</summary>
    public class CreationPolicyEnumerable<T> : IEnumerable<T>
    {
        private readonly Func<IEnumerator<T>> createEnumerator;

        public CreationPolicyEnumerable(Func<IEnumerator<T>> createEnumerator)
        {
            this.createEnumerator = createEnumerator ?? throw new ArgumentNullException(nameof(createEnumerator));
        }

        public IEnumerator<T> GetEnumerator() => createEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// Enumerates the target under an impersonation token made for each enumeration; the token is
    /// released when the enumeration ends or is disposed.
    /// </summary>
    public class EnumerableImpersonationDecorator<T> : IEnumerable<T>
    {
        private readonly IEnumerable<T> target;
        private readonly ICreationPolicy<ImpersonationToken> tokenCreationPolicy;

        public EnumerableImpersonationDecorator(IEnumerable<T> target, ICreationPolicy<ImpersonationToken> tokenCreationPolicy)
        {
            this.target = target ?? throw new ArgumentNullException(nameof(target));
            this.tokenCreationPolicy = tokenCreationPolicy ?? throw new ArgumentNullException(nameof(tokenCreationPolicy));
        }

        public IEnumerator<T> GetEnumerator()
        {
            using (new ImpersonationTokenContext(tokenCreationPolicy.Create()))
            {
                foreach (var item in target)
                {
                    yield return item;
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>Passes every item to the target; once the target is disposed, runs AfterDisposeDecorator.</summary>
    public class DisposableConsumerDecorator<T> : IDisposableConsumer<T>
    {
        private readonly IDisposableConsumer<T> target;

        public DisposableConsumerDecorator(IDisposableConsumer<T> target)
        {
            this.target = target ?? throw new ArgumentNullException(nameof(target));
        }

        public Action AfterDisposeDecorator { get; set; }

        public void Put(T item) => target.Put(item);

        public void Dispose()
        {
            target.Dispose();
            AfterDisposeDecorator?.Invoke();
        }
    }

    /// <summary>A readable stream with nothing in it.</summary>
    public class StreamEmpty : MemoryStream
    {
        public StreamEmpty()
            : base(new byte[0], false)
        {
        }
    }

    /// <summary>Passes everything to the target stream but leaves it open when closed.</summary>
    public class StreamNoCloseDecorator : Stream
    {
        private readonly Stream target;

        public StreamNoCloseDecorator(Stream target)
        {
            this.target = target ?? throw new ArgumentNullException(nameof(target));
        }

        public override bool CanRead => target.CanRead;
        public override bool CanSeek => target.CanSeek;
        public override bool CanWrite => target.CanWrite;
        public override long Length => target.Length;
        public override long Position { get => target.Position; set => target.Position = value; }
        public override void Flush() => target.Flush();
        public override int Read(byte[] buffer, int offset, int count) => target.Read(buffer, offset, count);
        public override long Seek(long offset, SeekOrigin origin) => target.Seek(offset, origin);
        public override void SetLength(long value) => target.SetLength(value);
        public override void Write(byte[] buffer, int offset, int count) => target.Write(buffer, offset, count);

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                target.Flush();
            }
            base.Dispose(disposing);
        }
    }
}
