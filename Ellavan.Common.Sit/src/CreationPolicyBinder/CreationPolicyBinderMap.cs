using Ellavan.Common.Sit.CreationPolicy;
using System;
using System.Collections.Generic;

namespace Ellavan.Common.Sit.CreationPolicyBinder
{
	/// <summary>
	/// Register the different <see cref="ICreationPolicy"/> allowing for a runtime change on the creation policies applied
	/// </summary>
	public class CreationPolicyBinderMap : ICreationPolicyBinder
	{
		readonly Dictionary<Type, ICreationPolicy<Object[],Object>> creationPolicies;

		public CreationPolicyBinderMap()
		{
			creationPolicies = new Dictionary<Type, ICreationPolicy<Object[], Object>>();
		}

		/// <summary>
		/// Throws KeyNotFoundException when no policy is registered for TOut, rather than returning
		/// null.
		/// </summary>
		public ICreationPolicy<Object[], TOut> GetCreationPolicy<TOut>()
		{
			if (creationPolicies.ContainsKey(typeof(TOut)))
				return (ICreationPolicy<Object[], TOut>)creationPolicies[typeof(TOut)];
			throw new KeyNotFoundException();
		}

		public void Register<TOut>(ICreationPolicy<Object[], TOut> creationPolicy)
		{
			Throw.IfNull(creationPolicy, "creationPolicy");

			// Registering the same TOut again replaces the earlier policy. The cast to the
			// Object-returning interface needs a reference-type TOut and a variant interface, or
			// it throws at runtime.
			creationPolicies[typeof(TOut)] = (ICreationPolicy<Object[], Object>)creationPolicy;
		}

		/// <summary>
		/// Unegister a <see cref="ICreationPolicy{,}"/> from the binder
		/// </summary>
		/// <typeparam name="TOut">The target type.</typeparam>
		public void Unregister<TOut>()
		{
			// Unregistering a type that was never registered does nothing.
			if (creationPolicies.ContainsKey(typeof(TOut)))
				creationPolicies.Remove(typeof(TOut));
		}
	}
}
