using Ellavan.Common.Sit.CreationPolicy;
using Ellavan.Common.Sit.Provider;
using System;

namespace Ellavan.Common.Sit.CreationRepository.Adapter
{

	/// <summary>
	/// Adapter between a generic <see cref="ICreationRepository{, }"/> and a <see cref="ICreationRepository{}"/>
	/// This class use a context of the execution
	/// </summary>
	/// <typeparam name="TContext">The context key type</typeparam>
	public class CreationRepositoryContextAdapter<TContext, T> : ICreationRepository<T>
	{
		private readonly TContext context;
		private readonly ICreationRepository<TContext, T> target;

		/// <summary>
		/// Initialize this instance by the generic <see cref="ICreationRepository{, }"/> interface a default value and the extra parameter for the delete method.
		/// </summary>
		public CreationRepositoryContextAdapter(ICreationRepository<TContext, T> target, TContext context)
		{
			this.target = target ?? throw new ArgumentNullException("target");
			// The context is not null-checked; a null key fails only when the target uses it.
			this.context = context;
		}

		/// <summary>
		/// Get an new instance or the instanciated instance
		/// </summary>
		/// <returns>The instance.</returns>
		public T Get()
		{
			return target.Get(context);
		}

		/// <summary>
		/// Delete the contained instance
		/// </summary>
		public void Delete()
		{
			target.Delete(context);
		}
	}
}
