/*
 * Two compositors, with and without context, pass their components to the Compositor base. Each
 * implements Get by handing the base helper a call to a component's Get. The base helper decides
 * which components run and whose result is returned; the context version captures the context in
 * the lambda.
 */
namespace Ellavan.Common.Sit.Provider.Compositor
{
    public class FirstSuccessfullProviderCompositor<T> : Compositor<IProvider<T>>, IProvider<T>
    {
        public FirstSuccessfullProviderCompositor(params IProvider<T>[] components) : base(components)
        {
        }

        public T Get()
        {
            return ExecuteFunctionTillFirstSuccessfullExecution(x => x.Get());
        }
    }

    public class FirstSuccessfullProviderCompositor<TContext, T> : Compositor<IProvider<TContext, T>>, IProvider<TContext, T>
    {
        public FirstSuccessfullProviderCompositor(params IProvider<TContext, T>[] components) : base(components)
        {
        }

        public T Get(TContext context)
        {
            return ExecuteFunctionTillFirstSuccessfullExecution(x => x.Get(context));
        }
    }
}
