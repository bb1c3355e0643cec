// Written from their callers (126's BackgroundTaskManagerProxy, its collector and reader factories):
// context creation policies made from a function, for the context counts those callers use, beside
// the one-context ContextCreationPolicyAdapter (SitPolicies.cs); and the seven-context arity of
// IContextCreationPolicy (ItemCollector's collector factory).
using System;

namespace Ellavan.Spa.Common
{
    /// <summary>Creates a T from seven context values.</summary>
    public interface IContextCreationPolicy<out T, in TContext1, in TContext2, in TContext3, in TContext4, in TContext5, in TContext6, in TContext7>
    {
        T Create(TContext1 context1, TContext2 context2, TContext3 context3, TContext4 context4, TContext5 context5, TContext6 context6, TContext7 context7);
    }

    /// <summary>A 2-context creation policy made from a function.</summary>
    public class ContextCreationPolicyAdapter<T, TContext1, TContext2> : IContextCreationPolicy<T, TContext1, TContext2>
    {
        private readonly Func<TContext1, TContext2, T> create;

        public ContextCreationPolicyAdapter(Func<TContext1, TContext2, T> create)
        {
            this.create = create ?? throw new ArgumentNullException(nameof(create));
        }

        public T Create(TContext1 context1, TContext2 context2) => create(context1, context2);
    }

    /// <summary>A 3-context creation policy made from a function.</summary>
    public class ContextCreationPolicyAdapter<T, TContext1, TContext2, TContext3> : IContextCreationPolicy<T, TContext1, TContext2, TContext3>
    {
        private readonly Func<TContext1, TContext2, TContext3, T> create;

        public ContextCreationPolicyAdapter(Func<TContext1, TContext2, TContext3, T> create)
        {
            this.create = create ?? throw new ArgumentNullException(nameof(create));
        }

        public T Create(TContext1 context1, TContext2 context2, TContext3 context3) => create(context1, context2, context3);
    }

    /// <summary>A 4-context creation policy made from a function.</summary>
    public class ContextCreationPolicyAdapter<T, TContext1, TContext2, TContext3, TContext4> : IContextCreationPolicy<T, TContext1, TContext2, TContext3, TContext4>
    {
        private readonly Func<TContext1, TContext2, TContext3, TContext4, T> create;

        public ContextCreationPolicyAdapter(Func<TContext1, TContext2, TContext3, TContext4, T> create)
        {
            this.create = create ?? throw new ArgumentNullException(nameof(create));
        }

        public T Create(TContext1 context1, TContext2 context2, TContext3 context3, TContext4 context4) => create(context1, context2, context3, context4);
    }

    /// <summary>A 5-context creation policy made from a function.</summary>
    public class ContextCreationPolicyAdapter<T, TContext1, TContext2, TContext3, TContext4, TContext5> : IContextCreationPolicy<T, TContext1, TContext2, TContext3, TContext4, TContext5>
    {
        private readonly Func<TContext1, TContext2, TContext3, TContext4, TContext5, T> create;

        public ContextCreationPolicyAdapter(Func<TContext1, TContext2, TContext3, TContext4, TContext5, T> create)
        {
            this.create = create ?? throw new ArgumentNullException(nameof(create));
        }

        public T Create(TContext1 context1, TContext2 context2, TContext3 context3, TContext4 context4, TContext5 context5) => create(context1, context2, context3, context4, context5);
    }

    /// <summary>A 7-context creation policy made from a function.</summary>
    public class ContextCreationPolicyAdapter<T, TContext1, TContext2, TContext3, TContext4, TContext5, TContext6, TContext7> : IContextCreationPolicy<T, TContext1, TContext2, TContext3, TContext4, TContext5, TContext6, TContext7>
    {
        private readonly Func<TContext1, TContext2, TContext3, TContext4, TContext5, TContext6, TContext7, T> create;

        public ContextCreationPolicyAdapter(Func<TContext1, TContext2, TContext3, TContext4, TContext5, TContext6, TContext7, T> create)
        {
            this.create = create ?? throw new ArgumentNullException(nameof(create));
        }

        public T Create(TContext1 context1, TContext2 context2, TContext3 context3, TContext4 context4, TContext5 context5, TContext6 context6, TContext7 context7) => create(context1, context2, context3, context4, context5, context6, context7);
    }
}
