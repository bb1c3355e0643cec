using System;
using Ellavan.Common.Sit.CreationPolicy;

namespace Ellavan.Common.Sit.CreationRepository
{
	/// <summary>
	/// Simple CreationRepository that contains one default instance
	/// </summary>
	/// <remarks>
	/// This class acts like a singleton in creation and deletion
	/// </remarks>
	/// <typeparam name="T">Instance type</typeparam>
	public class CreationRepositoryInstance<T> : ICreationRepository<T>
	{
		private readonly Action<T> deletePolicy;
		private readonly ICreationPolicy<T> creationPolicy;

		private T instance;
		/// <summary>
		/// Kept apart from the instance because a created value may equal default(T), such as null
		/// or zero.
		/// </summary>
		private bool isValueCreated;

		public CreationRepositoryInstance(ICreationPolicy<T> creationPolicy, Action<T> deletePolicy)
			: this()
		{
			this.creationPolicy = creationPolicy ??
				  throw new ArgumentNullException("creationPolicy");
			this.deletePolicy = deletePolicy;
		}

		CreationRepositoryInstance()
		{
			instance = default(T);
			isValueCreated = false;
		}

		/// <summary>
		/// Gets the instance
		/// </summary>
		public T Get()
		{
			// Not thread-safe on its own; wrap in the thread-safe decorator when shared.
			if (!isValueCreated)
			{
				instance = creationPolicy.Create();
				isValueCreated = true;
			}

			return instance;
		}

		/// <summary>
		/// Delete instance and clear reference
		/// </summary>
		public void Delete()
		{
			// The state is cleared before the delete policy runs, so a throwing policy still
			// leaves the repository empty and the next Get creates anew. Delete before any Get
			// passes default(T) to the policy.
			var currentInstance = instance;

			instance = default(T);
			isValueCreated = false;

			// <summary>
			// Apply delete policy if exists
			// </summary>
			deletePolicy?.Invoke(currentInstance);
		}
	}
}
