/*
 * Base for types that send one call to each of a fixed, non-empty array of components, using three
 * helpers. The action helper and the collecting function helper visit every component even after
 * one throws, then raise a single AggregateException holding every caught exception. The
 * first-success helper tries components in array order and throws only if every one fails.
 * Subclasses choose the helper that fits each operation.
 */
using System;
using System.Collections.Generic;
namespace Ellavan.Common.Sit
{
    public abstract class Compositor<T>
    {
        private readonly T[] components;
        public Compositor(T[] components)
        {
            Throw.IfNull(components, "components");
            Throw.IfEmpty(components, "components");
            this.components = Throw.IfNullElseReturn(components, "components");
        }
        protected void ExecuteActionForAllComponents(Action<T> action)
        {
            var exceptions = new List<Exception>();
            foreach (var component in components)
            {
                try
                {
                    action(component);
                }
                catch (Exception e)
                {
                    exceptions.Add(e);
                }
            }
            if(exceptions.Count > 0)
            {
                throw new AggregateException(exceptions);
            }
        }
        /// <summary>
        /// Results come back in component order; if any component throws, the partial results are
        /// dropped and the aggregate exception is thrown instead.
        /// </summary>
        protected List<R> ExecuteFunctionForAllComponents<R>(Func<T, R> function)
        {
            var result = new List<R>();
            var exceptions = new List<Exception>();
            foreach (var component in components)
            {
                try
                {
                    result.Add(function(component));
                }
                catch (Exception e)
                {
                    exceptions.Add(e);
                }
            }
            if (exceptions.Count > 0)
            {
                throw new AggregateException(exceptions);
            }
            return result;
        }
        protected R ExecuteFunctionTillFirstSuccessfullExecution<R>(Func<T, R> function)
        {
            var exceptions = new List<Exception>();
            foreach (var component in components)
            {
                try
                {
                   // Any normal return ends the search, even a null or default result; later
                   // components are not called.
                   return function(component);
                }
                catch (Exception e)
                {
                    exceptions.Add(e);
                }
            }
            // Reached only when every component threw, so the aggregate holds one exception per
            // component, in array order.
            throw new AggregateException(exceptions);
        }
    }
}
