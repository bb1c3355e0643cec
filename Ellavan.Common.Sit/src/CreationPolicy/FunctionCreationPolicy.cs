using System;

namespace Ellavan.Common.Sit.CreationPolicy
{
	public static class FunctionCreationPolicy
	{
		/// <summary>
		/// Type inference from the delegate lets callers skip naming the generic arguments.
		/// </summary>
		public static FunctionCreationPolicy<T> Create<T>(Func<T> function)
		{
			return new FunctionCreationPolicy<T>(function);
		}

		public static FunctionCreationPolicy<TContext, T> Create<TContext, T>(Func<TContext, T> function)
		{
			return new FunctionCreationPolicy<TContext, T>(function);
		}
	}

	public class FunctionCreationPolicy<T> : ICreationPolicy<T>
	{
		private readonly Func<T> factoryMethod;

		/// <summary>
		/// A null factory is accepted here and only fails when Create is called.
		/// </summary>
		public FunctionCreationPolicy(Func<T> factoryMethod)
		{
			this.factoryMethod = factoryMethod;
		}

		/// <summary>
		/// Create the target instance using the factory method
		/// </summary>
		/// <returns>A reference to a <typeparamref name="T"/> object returned by the factory method.</returns>
		public T Create()
		{
			return factoryMethod.Invoke();
		}
	}

	public class FunctionCreationPolicy<TContext, T> : ICreationPolicy<TContext, T>
	{
		public FunctionCreationPolicy(Func<TContext, T> factoryMethod)
		{
			FactoryMethod = factoryMethod;
		}

		/// <summary>
		/// Settable, so the factory can be swapped after construction; Create uses whichever
		/// delegate is current.
		/// </summary>
		public Func<TContext, T> FactoryMethod { get; set; }

		/// <summary>
		/// Create the target instance using the factory method
		/// </summary>
		/// <param name="context">The information used to build the target instance.</param>
		/// <returns>A reference to a <typeparamref name="T"/> object returned by the factory method.</returns>
		public T Create(TContext context)
		{
			return FactoryMethod.Invoke(context);
		}
	}
}
